/*
 * Sends electronic invoice returns from the nfepack database to a Progress database.
 * EnviaRetornoNfeParaDatasul selects invoices in status 6 from three issuer CNPJs, registered
 * within three days of now and not yet listed in NFE_PROC. For each one it reads the SEFAZ
 * protocol and calls EnviaRetorno, which writes the protocol and key into nota-fiscal and sets
 * sit-nf-eletro to 3. After that succeeds, InsereProtocolo records the sequence in NFE_PROC so
 * later runs skip it. Errors collect in the Erros list; a database error replaces that list with
 * the access object's own list.
 */
using System;
using System.Data;
using System.Collections;
using Util;
using dba;


namespace Integrator
{
	public class Nfe
	{
		/// <summary>
		/// Shared query text. Each method rebuilds it before running a query, so none of them
		/// depends on its earlier value.
		/// </summary>
		private string Sql = "";
 
		private Funcoes Funcoes = new Funcoes();
		private DbAcesso dbAcess = new DbAcesso();
		private ArrayList Erros = new ArrayList();
		/// <summary>
		/// Callers read this after a false return, or after a run, to see the messages from
		/// invoices that were skipped.
		/// </summary>
		public ArrayList Erro{get {return Erros; } set { Erros = value;}}
		// Le retornos do Sistema de NFe e envia para o Datasul
		public bool EnviaRetornoNfeParaDatasul(string Banco)
		{	
			DataSet Dados = new DataSet() ;
			DataSet DProtocolo = new DataSet() ;

			// The NOT IN against NFE_PROC excludes invoices already sent, because InsereProtocolo
			// adds each one there after it is sent successfully.
			Sql = "SELECT NUM_SEQ_NFE, NUM_DOCTO_FISCAL , NUM_SERIE_DOCTO_FISCAL, NUM_CNPJ_ESTAB_GERDOR, A_ID " + 
				  "FROM INTERF_NFE " +
				  "WHERE (NUM_CNPJ_ESTAB_GERDOR='06345926000103' OR NUM_CNPJ_ESTAB_GERDOR='06345926000286' OR NUM_CNPJ_ESTAB_GERDOR='06345926000790') " + 
				  "AND IND_STATUS_NFE = 6 " +
				  "AND DAT_REG_NFE BETWEEN (GETDATE()-3) AND (GETDATE()+3) " +
				  "AND NUM_SEQ_NFE NOT IN (SELECT NUM_SEQ_NFE FROM NFE_PROC)" ;
				  
			Dados = dbAcess.execSql(Sql, "nfepack") ;
			if (dbAcess.Erros.Count > 0)
			{
				Erro = dbAcess.Erros;
				return false;

			}
			if (Dados.Tables.Count == 0)
			{
				Erro.Add("Nfe.EnviaRetornoNfeParaDatasul: Erro execução SQL");
				return false;
			}
			int Seq, Serie;
			string Nota, Prot, CodNota,Cnpj;
			DateTime Date;
			for (int i=0; i < Dados.Tables[0].Rows.Count; i++)
			{
				Seq		 = Funcoes.getInt(Dados.Tables[0].Rows[i]["NUM_SEQ_NFE"]);
				// Left-pads the invoice number to seven digits, so "1234" becomes "0001234" before
				// it is matched against nr-nota-fis.
				Nota	 = Dados.Tables[0].Rows[i]["NUM_DOCTO_FISCAL"].ToString().PadLeft(7,'0');
				Serie	 = Funcoes.getInt(Dados.Tables[0].Rows[i]["NUM_SERIE_DOCTO_FISCAL"]);
				Date     = System.DateTime.Now;
				CodNota  = Dados.Tables[0].Rows[i]["A_ID"].ToString();
				Cnpj	 = Dados.Tables[0].Rows[i]["NUM_CNPJ_ESTAB_GERDOR"].ToString();

				// Prefixes fifteen zeros and keeps the rightmost 15 characters, so protocol
				// 123456789 becomes "000000123456789". This gives the length that EnviaRetorno
				// requires.
				Sql = "SELECT RIGHT('000000000000000' + LTRIM(CAST(NUM_PROTOC_SEFAZ AS VARCHAR(15))),15) FROM ITEM_LOTE_NFE WHERE NUM_SEQ_NFE = "+ Seq.ToString() + " AND NUM_PROTOC_SEFAZ IS NOT NULL";
				DProtocolo = dbAcess.execSql(Sql, "nfepack") ;
				
				if (dbAcess.Erros.Count > 0)
				{
					Erro = dbAcess.Erros;
					return false;

				}
				if (DProtocolo.Tables.Count == 0)
				{
					Erro.Add("Nfe.EnviaRetornoNfeParaDatasul: Erro execução SQL");
					return false;
				}
				// Uses the first protocol row. An invoice with no protocol yet is left for a later
				// run.
				if (DProtocolo.Tables[0].Rows.Count == 0)
					continue;
				Prot	 = DProtocolo.Tables[0].Rows[0][0].ToString();
				
				// Each CNPJ is also matched without its leading zero, for values stored without
				// it. Each issuer is sent with its own estabel code: 91, 92 or 93. If either step
				// fails, the loop moves on to the next invoice. When EnviaRetorno succeeded but
				// InsereProtocolo failed, the invoice is not in NFE_PROC and is sent again on a
				// later run.
				if (Cnpj == "06345926000103" || Cnpj == "6345926000103")
				{
					if (!EnviaRetorno(91, Serie, Nota, Prot, CodNota, Date, Banco))
						continue;
					else
					{
						if (!InsereProtocolo(Seq))
							continue;
					}
				}
				if (Cnpj == "06345926000286" || Cnpj == "6345926000286")
				{
					if (!EnviaRetorno(92, Serie, Nota, Prot, CodNota, Date, Banco))
						continue;
					else
					{
						if (!InsereProtocolo(Seq))
							continue;
					}
				}
				if (Cnpj == "06345926000790" || Cnpj == "6345926000790")
				{
					if (!EnviaRetorno(93, Serie, Nota, Prot, CodNota, Date, Banco))
						continue;
					else
					{
						if (!InsereProtocolo(Seq))
							continue;
					}
				}


			}	
			// Returns true even when some invoices were skipped. Their messages stay in Erro.
			return true;
		}

		// Recebe nfe.processada NFE e envia para datasul insere NFE Processada Datasul
		public bool EnviaRetorno(int estabel, int serie, string nota, string protocolo, string chave, System.DateTime confirma, string Banco)
		{
			
			// Opens a new Progress access object on every call, using the Banco passed in.
			dba.DbAcessoProgress dbP = new dba.DbAcessoProgress("mov2mult", false, true, Banco);
 
			DataSet DRetorno = new DataSet() ;
			
			// A protocol that is not 15 characters or a key that is not 44 skips every write and
			// returns false, so the invoice is not recorded as processed and is tried again.
			if (protocolo.Length == 15 && chave.Length == 44)
			{

				// updatate -- buscar protoc e chave atuis
			
				Sql = "SELECT [char-1], [char-2] "	+ 
						"FROM PUB.[nota-fiscal]  "    + 
						"WHERE [cod-estabel] = " + estabel.ToString() +
						"   AND [serie] = " + serie.ToString() +
						"   AND [nr-nota-fis] = '" + EscapaSql(nota) + "' " ;

				DRetorno = dbP.ExecSql(Sql, "mov2mult", Banco);
				if (dbP.Erro.Count > 0)
				{
					Erro.Add("Nfe.EnviaRetorno [nota-fiscal]: " + dbP.Erro[0].ToString());
					return false;
				}
				if (DRetorno.Tables.Count == 0)
				{
					Erro.Add("Nfe.EnviaRetorno: Erro execução SQL [nota-fiscal]");
					return false;
				}
				if (DRetorno.Tables[0].Rows.Count == 0)
				{
					Erro.Add("Nfe.EnviaRetorno: nota não encontrada [nota-fiscal] " + nota);
					return false;
				}
				string char1, char2, newchar1, newchar2;
				// Takes the first matching invoice.
				char1 = DRetorno.Tables[0].Rows[0][0].ToString();
				// char-2 is padded with spaces to 46, so a shorter value still takes the key.
				char2  = DRetorno.Tables[0].Rows[0][1].ToString().PadRight(46);
				// Puts the protocol at positions 96 to 110 of char-1. A 50-character value is
				// padded to 96 and then gets the protocol, for 111 characters. A longer value
				// keeps its text from position 111 onward.
				if (char1.Length < 111)
					newchar1 = char1.PadRight(96).Substring(0, 96) + protocolo;
				else
					newchar1 = char1.Substring(0, 96)	+ protocolo + char1.Substring(111);
				// Keeps the first two characters of char-2, writes the 44-character key, then
				// keeps everything from position 46 on.
				newchar2 = char2.Substring(0, 2) + chave + char2.Substring(46);
			
				Sql = "UPDATE PUB.[nota-fiscal]    SET [char-1] = '" + EscapaSql(newchar1) + 
				"', [char-2] = '" + EscapaSql(newchar2) + 
						"'  WHERE [cod-estabel] = " + estabel.ToString() +
						"   AND [serie] = " + serie.ToString() +
						"   AND [nr-nota-fis] = '" + EscapaSql(nota) + "' " ;
				// nota-fiscal is updated before sit-nf-eletro. If the status update fails, the new
				// char fields stay written and the method returns false.
				dbP.Update(Sql, "mov2mult", Banco) ;
				if (dbP.Erro.Count > 0)
				{
					Erro.Add("Nfe.EnviaRetorno [nota-fiscal]: " + dbP.Erro[0].ToString());
					return false;

				}

				// Update Status NFE
				Sql =	"UPDATE PUB.[sit-nf-eletro] SET [idi-sit-nf-eletro] = 3 " + 
						" WHERE [cod-estabel] = " + estabel.ToString() +
						" AND [cod-serie] = " + serie.ToString() +
						" AND [cod-nota-fisc] = '" + EscapaSql(nota) + "' " ;
				dbP.Update(Sql, "mov2mult", Banco) ;
				if (dbP.Erro.Count > 0)
				{
					Erro.Add("Nfe.EnviaRetorno [idi-sit-nf-eletrol]: " + dbP.Erro[0].ToString());
					return false;
				}
			}
			else
			{
				Erro.Add("Nfe.EnviaRetorno: protocolo ou chave fora do tamanho " + nota);
				return false;
			}
			return true;

		}
		public bool InsereProtocolo(int seq)
		{
			// Marks the sequence as processed. This row is the only thing that stops the selection
			// query from picking the invoice again.
			Sql = "INSERT INTO nfe_proc values(" + seq.ToString() + ")";		
			dbAcess.execQueryUpdate(Sql, "nfepack") ;
			if (dbAcess.Erros.Count > 0)
			{
				Erro = dbAcess.Erros;
				return false;

			}
			return true;
		}

		private static string EscapaSql(string valor)
		{
			// Doubles single quotes so a value stays inside its quoted SQL literal. Null becomes
			// an empty string.
			return valor == null ? "" : valor.Replace("'", "''");
		}

	}


}
