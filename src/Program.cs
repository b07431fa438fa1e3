/*
 * Picks one integration job from the command line and runs it against the connection set named by
 * banco, under pt-BR culture. Provider factories listed in App.config are registered before any
 * job opens a connection, and progress builds each ERP connection object when a job asks for one.
 * The erros delegate is the only state the switch may rewire: by default it reads Integrar's list,
 * and the embarque, nfe and conector jobs point it at the objects that hold their errors. It is
 * called only after the job returns, and never when the job throws.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.Common;
using System.Globalization;
using dba;

namespace Integrator
{
    /// <summary>
    /// Runs one job: dotnet run --project src -- &lt;job&gt; [banco] [data]. Prints every entry of the
    /// job's error list and exits 0 when the job returned true, 1 otherwise.
    /// </summary>
    public static class Program
    {
        private const string Uso = "Uso: Integrator <tabelas|alerta|wms|obsoletos|embarque|retorno|margem|site|nfe|conector> [banco=sqlserver|cavalo] [data dd/MM/yyyy, só para margem]";

        public static int Main(string[] args)
        {
            // Both the default for new threads and the current thread get pt-BR, so the date
            // argument below and Funcoes' text conversions read dd/MM dates and comma decimals the
            // same way.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            foreach (ConnectionStringSettings conexao in ConfigurationManager.ConnectionStrings)
            {
                // Each providerName is registered as both the invariant name and the
                // assembly-qualified factory type, so DbAcesso's GetFactory(config.ProviderName)
                // resolves to that type; entries without one are skipped.
                if (!string.IsNullOrEmpty(conexao.ProviderName))
                    DbProviderFactories.RegisterFactory(conexao.ProviderName, conexao.ProviderName);
            }

            string job = args.Length > 0 ? args[0] : "";
            string banco = args.Length > 1 ? args[1] : "sqlserver";
            DateTime data = DateTime.MinValue;
            // margem needs a third argument in exactly dd/MM/yyyy; if it is missing or malformed
            // (a two-digit year, say), job is cleared so the usage line prints and the exit code
            // is 1.
            if (job == "margem" && !(args.Length > 2 && DateTime.TryParseExact(args[2], "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out data)))
                job = "";

            // Each call builds a new object and opens nothing yet; its connection is the database
            // name plus banco, such as ems2cad.sqlserver, so two calls for one database give two
            // separate error lists.
            Func<string, DbAcessoProgress> progress = db => new DbAcessoProgress(db, false, true, banco);
            Integrar integrar = new Integrar();
            // Read after the run: the jobs may swap their list for another one.
            Func<ArrayList> erros = () => integrar.Erro;
            bool ok;
            try
            {
                switch (job)
                {
                    case "tabelas":
                        // These are two distinct ems2espe objects, and only Integrar's list is
                        // printed afterwards.
                        ok = integrar.IntegrarTabelas(progress("ems2espe"), progress("ems2espe"), banco);
                        break;
                    case "alerta":
                        ok = integrar.AlertaAcumuloRegistros(progress("ems2espe"), banco);
                        break;
                    case "wms":
                        ok = integrar.IntegraWMS(progress("ems2espe"), progress("ems2cad"), banco);
                        break;
                    case "obsoletos":
                        ok = integrar.DesativaProdutosObsoletos(banco);
                        break;
                    case "embarque":
                        // The WMS's order import runs on its own object: an error left by the staging
                        // would otherwise stop it before it starts.
                        DbAcessoProgress ems2espe = progress("ems2espe");
                        Integrar importacao = new Integrar();
                        erros = () => { ArrayList todos = new ArrayList(integrar.Erro); todos.AddRange(importacao.Erro); return todos; };
                        // The non-short-circuit & runs SincPedido even when the staging returned
                        // false, and ok is true only when both succeed.
                        ok = integrar.IntegraEmbarqueWMS(ems2espe, ems2espe, banco) & importacao.SincPedido();
                        break;
                    case "retorno":
                        ok = integrar.RetornaWMSparaDatasul(progress("ems2espe"), banco);
                        break;
                    case "margem":
                        ok = integrar.GetDadosExtItNotaFisc(progress("ems2mov"), progress("ems2espe"), progress("ems2cad"), data, banco);
                        break;
                    case "site":
                        ok = integrar.IntegProdutoSite(progress("ems2cad"), banco);
                        break;
                    case "nfe":
                        Nfe nfe = new Nfe();
                        erros = () => nfe.Erro;
                        ok = nfe.EnviaRetornoNfeParaDatasul(banco);
                        break;
                    case "conector":
                        DbAcessoProgress erp = progress("ems2espe");
                        erros = () => erp.Erro;
                        ok = Conector(banco, erp);
                        break;
                    default:
                        Console.WriteLine(Uso);
                        return 1;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed; errors the job had already collected are
                // not.
                Console.WriteLine(ex.Message);
                return 1;
            }

            foreach (object erro in erros())
                Console.WriteLine(erro);
            return ok ? 0 : 1;
        }

        /// <summary>
        /// Moves one staged purchase document into the ERP, stopping at the first step that fails.
        /// A failed insert leaves its error on the ERP connection.
        /// </summary>
        private static bool Conector(string banco, DbAcessoProgress ems2espe)
        {
            IntegrarConector conector = new IntegrarConector();
            return conector.IncluirLdIntegrarDocumEst(banco, ems2espe)
                && conector.IncluirLdIntegrarItemDocEst(banco, ems2espe)
                && conector.IncluirLdIntegrarDupliApagar(banco, ems2espe)
                && conector.IncluirLdIntegrarDupliImp(banco, ems2espe)
                && conector.InsertLdIntegrarDocumEst(banco, ems2espe);
        }
    }
}
