using System.Collections;
using System.Collections.Generic;
using System.Data;
using dba;

namespace Tabelas
{
    /// <summary>
    /// Writes the ERP record of one row of pub.[ld-integrar-tabelas] to ldp_&lt;tabela&gt; of banco.
    /// The row's dados holds the record as campo=valor pairs joined by '|'; each field goes to the
    /// camelCase column of its name (cod-placa-1 to codPlaca1). The row with the same key fields is
    /// deleted first, so a later change to a record replaces the earlier one. A table without key
    /// fields keeps one row. The delete and the insert run in one transaction, so a row that fails
    /// leaves the table as it was. Each subclass only names its key fields.
    /// </summary>
    public abstract class TabelaIntegrada
    {
        public ArrayList Erro = new ArrayList();
        private DbAcesso dbAcess = new DbAcesso();
        private string[] chaves;

        protected TabelaIntegrada(params string[] chaves)
        {
            this.chaves = chaves;
        }

        public bool IncluiDados(DataRow drDados, string banco)
        {
            Erro.Clear();
            string tabela = "ldp_" + drDados["tabela"].ToString().Replace("-", "_");

            Dictionary<string, string> campos = new Dictionary<string, string>();
            foreach (string par in drDados["dados"].ToString().Split('|'))
            {
                int igual = par.IndexOf('=');
                if (igual > 0)
                    campos[par.Substring(0, igual).Trim()] = par.Substring(igual + 1);
            }

            string filtro = "";
            foreach (string chave in chaves)
            {
                if (!campos.ContainsKey(chave))
                {
                    Erro.Add(tabela + ": campo-chave '" + chave + "' ausente em dados");
                    return false;
                }
                filtro += (filtro == "" ? " WHERE " : " AND ") + "[" + Coluna(chave) + "] = @" + Coluna(chave);
            }

            string colunas = "";
            string valores = "";
            foreach (KeyValuePair<string, string> campo in campos)
            {
                colunas += (colunas == "" ? "" : ", ") + "[" + Coluna(campo.Key) + "]";
                valores += (valores == "" ? "" : ", ") + "@" + Coluna(campo.Key);
                dbAcess.addParam("@" + Coluna(campo.Key), campo.Value);
            }
            // The key fields are among the fields, so the INSERT's parameters serve the DELETE too.
            dbAcess.execTransacao("DELETE FROM " + tabela + filtro + "; INSERT INTO " + tabela + " (" + colunas + ") VALUES (" + valores + ")", banco);
            return Sucesso(tabela);
        }

        private bool Sucesso(string tabela)
        {
            if (dbAcess.Erros.Count == 0)
                return true;
            Erro.Add(tabela + ": " + dbAcess.Erros[0].ToString());
            return false;
        }

        private static string Coluna(string campo)
        {
            string[] partes = campo.Split('-', '_');
            string coluna = partes[0];
            for (int i = 1; i < partes.Length; i++)
            {
                if (partes[i] != "")
                    coluna += char.ToUpper(partes[i][0]) + partes[i].Substring(1);
            }
            return coluna;
        }
    }
}
