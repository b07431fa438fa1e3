// Stand-in for the servers that cannot run here: the SQL Server databases (the warehouse, the WMS,
// the NF-e system and the web site's CMS) and the ERP's Progress databases, read over ODBC. It is an
// ADO.NET provider factory over SQLite. A connection string names the database file (Data Source)
// and the schema script (Schema, beside the program) that makes its tables when the file has none.
// The SQL the program sends is turned into SQLite's dialect; EXEC of a procedure runs the stand-in's
// SQL for it, written in the schema script after a line "-- procedimento: <name>".
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    public sealed class FabricaSqlite : DbProviderFactory
    {
        public static readonly FabricaSqlite Instance = new FabricaSqlite();

        public override DbConnection CreateConnection()
        {
            return new ConexaoSqlite();
        }
    }

    public class ConexaoSqlite : SqliteConnection
    {
        private string esquema;

        public override string ConnectionString
        {
            get { return base.ConnectionString; }
            set
            {
                DbConnectionStringBuilder partes = new DbConnectionStringBuilder { ConnectionString = value };
                object nome;
                esquema = partes.TryGetValue("Schema", out nome) ? Path.Combine(AppContext.BaseDirectory, nome.ToString()) : null;
                partes.Remove("Schema");
                base.ConnectionString = partes.ConnectionString;
            }
        }

        public override void Open()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DataSource)));
            base.Open();
            CreateFunction("direita", (string texto, int n) => texto.Length <= n ? texto : texto.Substring(texto.Length - n));
            if (esquema == null)
                return;
            using (SqliteCommand comando = base.CreateCommand())
            {
                comando.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table'";
                if ((long)comando.ExecuteScalar() > 0)
                    return;
                // A DECIMAL column becomes REAL, so that each of its values is read back as a double
                // (the reader types a column by its first row, and SQLite keeps 400 as an integer).
                comando.CommandText = Regex.Replace(Secao(null), @"\bDECIMAL\s*\([\d\s,]*\)", "REAL", RegexOptions.IgnoreCase);
                comando.ExecuteNonQuery();
            }
        }

        public override SqliteCommand CreateCommand()
        {
            return new ComandoSqlite { Connection = this, Transaction = Transaction };
        }

        /// <summary>
        /// The schema script up to its first procedure (procedimento null), or the named procedure.
        /// </summary>
        internal string Secao(string procedimento)
        {
            string[] secoes = Regex.Split(File.ReadAllText(esquema), @"^--\s*procedimento:\s*", RegexOptions.Multiline);
            if (procedimento == null)
                return secoes[0];
            foreach (string secao in secoes.Skip(1))
            {
                int fim = secao.IndexOf('\n');
                if (secao.Substring(0, fim).Trim().Equals(procedimento, StringComparison.OrdinalIgnoreCase))
                    return secao.Substring(fim + 1).Trim().TrimEnd(';');
            }
            throw new InvalidOperationException("Procedimento não encontrado: " + procedimento);
        }
    }

    public class ComandoSqlite : SqliteCommand
    {
        private int marcadores;

        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = Traduzir(value); }
        }

        private const RegexOptions Ic = RegexOptions.IgnoreCase;

        public override SqliteDataReader ExecuteReader(System.Data.CommandBehavior behavior)
        {
            for (int i = 0; i < marcadores && i < Parameters.Count; i++)
                Parameters[i].ParameterName = "@p" + i;
            return base.ExecuteReader(behavior);
        }

        /// <summary>
        /// Turns SQL Server's and Progress's SQL into SQLite's, outside quoted literals and bracketed
        /// names, and separates the statements of a batch with ';'.
        /// </summary>
        private string Traduzir(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            List<string> guardados = new List<string>();
            string texto = Regex.Replace(sql, @"'(?:[^']|'')*'|\[[^\]]*\]", m =>
            {
                guardados.Add(m.Value);
                return (m.Value[0] == '\'' ? "\u0001" : "\u0002") + (guardados.Count - 1) + "\u0003";
            });

            // ODBC's ? markers take the parameters in order: the k-th becomes @p<k>.
            marcadores = 0;
            texto = Regex.Replace(texto, @"\?", m => "@p" + marcadores++);
            texto = Regex.Replace(texto, @"\b(pub|WMS\.dbo)\.", "", Ic);
            texto = Regex.Replace(texto, @"\bWITH\s*\(\s*NOLOCK\s*\)", "", Ic);
            texto = Regex.Replace(texto, @"\bDECLARE\b[^;]*;", "", Ic);
            // BEGIN IMMEDIATE is SQLite's own, sent when a transaction starts.
            texto = Regex.Replace(texto, @"\bSET\s+IDENTITY_INSERT\s+\S+\s+(ON|OFF)\b|\bBEGIN\b(?!\s+IMMEDIATE)|\bEND\b", ";", Ic);
            texto = Regex.Replace(texto, @"\bCONVERT\s*\(\s*SQL_DOUBLE\s*,\s*PRO_ELEMENT\s*\(\s*([^,()]+?)\s*,\s*1\s*,\s*1\s*\)\s*\)", "$1", Ic);
            texto = Regex.Replace(texto, @"\bGETDATE\s*\(\s*\)(?:\s*([+-])\s*(\d+))?", m =>
                "datetime('now', 'localtime'" + (m.Groups[1].Success ? ", '" + m.Groups[1].Value + m.Groups[2].Value + " days'" : "") + ")", Ic);
            texto = Regex.Replace(texto, @"(\u0001\d+\u0003)\s*\+|\+(\s*\u0001\d+\u0003)", m =>
                m.Groups[1].Success ? m.Groups[1].Value + " ||" : "||" + m.Groups[2].Value);
            texto = Regex.Replace(texto, @"\bRIGHT\s*\(", "direita(", Ic);
            texto = Regex.Replace(texto, @"\b(DELETE|INSERT|UPDATE|EXEC)\b", ";$1", Ic);

            List<string> comandos = new List<string>();
            foreach (string parte in texto.Split(';'))
            {
                string comando = parte.Trim();
                Match exec = Regex.Match(comando, @"^EXEC\s+(\w+)", Ic);
                Match top = Regex.Match(comando, @"\bTOP\s+(\d+)\s*", Ic);
                if (exec.Success)
                    comando = ((ConexaoSqlite)Connection).Secao(exec.Groups[1].Value);
                else if (top.Success)
                    comando = comando.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
                if (comando != "")
                    comandos.Add(comando);
            }
            return Regex.Replace(string.Join(";\n", comandos), "[\u0001\u0002](\\d+)\u0003", m => guardados[int.Parse(m.Groups[1].Value)]);
        }
    }
}
