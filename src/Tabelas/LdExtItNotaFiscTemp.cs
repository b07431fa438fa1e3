/*
 * Saves one margin line to its temp table by reflecting over its own public fields. Incluir and
 * Modificar build their column and SET lists from those fields, and Executar binds every field as
 * a parameter before each statement. Localizar, Incluir and Modificar share the same key filter
 * and the same parameter set.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using dba;

namespace Tabelas
{
    /// <summary>
    /// One invoice line of the contribution margin in ldp_ld_ext_it_nota_fisc_temp. Each public
    /// field is the column of the same name, in the same order as the table. The amounts are for the
    /// whole line; Margem is a percentage of ROL.
    /// </summary>
    public class LdExtItNotaFiscTemp
    {
        public string CodEstabel;
        public string NrNotaFis;
        public string Serie;
        public int NrSeqFat;
        public string ItCodigo;
        public DateTime DtEmisNota;
        public decimal CustoTotal;
        public decimal Frete;
        public decimal Logistica;
        public decimal Comissao;
        public decimal DescFin;
        public decimal ICMS;
        public decimal PIS;
        public decimal Cofins;
        public decimal OutrosImpostos;
        public decimal DF;
        public decimal DFMatriz;
        public decimal DFRegional;
        public decimal Armazenagem;
        public decimal PercCresc;
        public decimal PercRoyalty;
        public decimal PercDescAdd;
        public decimal PrecoTabela;
        public decimal Lucro;
        public decimal ROL;
        public decimal Margem;

        /// <summary>
        /// Holds at most one message, from the last call; empty means that call succeeded.
        /// </summary>
        public ArrayList Erro { get; } = new ArrayList();

        private const string Tabela = "ldp_ld_ext_it_nota_fisc_temp";
        private const string Chave = " WHERE CodEstabel = @CodEstabel AND NrNotaFis = @NrNotaFis AND Serie = @Serie AND NrSeqFat = @NrSeqFat";
        private DbAcesso dbAcess = new DbAcesso();

        /// <summary>
        /// True when the temp table already holds the line with this establishment, invoice, series
        /// and sequence.
        /// </summary>
        public bool Localizar(string banco)
        {
            DataSet dados = Executar("SELECT COUNT(*) FROM " + Tabela + Chave, banco, "Localizar");
            // A failed query returns an empty DataSet, so the result is false and the reason is in
            // Erro; a count of 1 gives true.
            return dados.Tables.Count > 0 && Convert.ToInt32(dados.Tables[0].Rows[0][0]) > 0;
        }

        public bool Incluir(string banco)
        {
            string colunas = "";
            string valores = "";
            // GetFields yields public fields only, so Erro (a property), the private dbAcess and
            // the private constants never become columns.
            foreach (FieldInfo campo in GetType().GetFields())
            {
                colunas += (colunas == "" ? "" : ", ") + campo.Name;
                valores += (valores == "" ? "" : ", ") + "@" + campo.Name;
            }
            Executar("INSERT INTO " + Tabela + " (" + colunas + ") VALUES (" + valores + ")", banco, "Incluir");
            return Erro.Count == 0;
        }

        public bool Modificar(string banco)
        {
            string valores = "";
            foreach (FieldInfo campo in GetType().GetFields())
                valores += (valores == "" ? "" : ", ") + campo.Name + " = @" + campo.Name;
            // Every column is set, key columns included; they get the same values the WHERE
            // matches, so the key stays unchanged.
            Executar("UPDATE " + Tabela + " SET " + valores + Chave, banco, "Modificar");
            return Erro.Count == 0;
        }

        private DataSet Executar(string sql, string banco, string operacao)
        {
            // Both lists are cleared because DbAcesso keeps its errors across calls; without this,
            // one past failure would make every later call report false.
            Erro.Clear();
            dbAcess.Erros.Clear();
            // All fields are bound for every statement, even the COUNT that uses only the four key
            // parameters.
            foreach (FieldInfo campo in GetType().GetFields())
                dbAcess.addParam("@" + campo.Name, campo.GetValue(this));
            DataSet dados = dbAcess.execSql(sql, banco);
            if (dbAcess.Erros.Count > 0)
                Erro.Add(Tabela + "." + operacao + ": " + dbAcess.Erros[0].ToString());
            return dados;
        }
    }
}
