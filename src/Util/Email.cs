using System.Configuration;
using System.IO;
using System.Net.Mail;

namespace Util
{
    /// <summary>
    /// Sends an HTML message through the SMTP server of the SmtpServidor setting. When SmtpPasta is
    /// set, the message is written as an .eml file to that folder instead.
    /// </summary>
    public static class Email
    {
        public static void Enviar(string de, string para, string assunto, string corpo)
        {
            using (MailMessage mensagem = new MailMessage(de, para, assunto, corpo))
            using (SmtpClient smtp = new SmtpClient(ConfigurationManager.AppSettings["SmtpServidor"]))
            {
                mensagem.IsBodyHtml = true;
                string pasta = ConfigurationManager.AppSettings["SmtpPasta"];
                if (!string.IsNullOrEmpty(pasta))
                {
                    smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    smtp.PickupDirectoryLocation = Directory.CreateDirectory(pasta).FullName;
                }
                smtp.Send(mensagem);
            }
        }
    }
}
