using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace dba
{
    /// <summary>
    /// Runs SQL on the database named by banco in App.config's connectionStrings, with the provider
    /// factory its providerName names. Each call opens its own connection. A failure adds its
    /// message to Erros, which is never cleared here: the callers clear it.
    /// </summary>
    public class DbAcesso
    {
        public ArrayList Erros = new ArrayList();
        private List<KeyValuePair<string, object>> parametros = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// The parameter waits for the next statement, which takes it. Null is sent as DBNull.
        /// </summary>
        public void addParam(string nome, object valor)
        {
            parametros.Add(new KeyValuePair<string, object>(nome, valor ?? DBNull.Value));
        }

        /// <summary>
        /// One table with the rows read, or an empty DataSet when the statement failed.
        /// </summary>
        public DataSet execSql(string sql, string banco)
        {
            DataSet dados = new DataSet();
            Executar(sql, banco, comando =>
            {
                DataTable tabela = new DataTable();
                using (DbDataReader leitor = comando.ExecuteReader())
                {
                    tabela.Load(leitor);
                }
                dados.Tables.Add(tabela);
            });
            return dados;
        }

        public void execQueryUpdate(string sql, string banco)
        {
            Executar(sql, banco, comando => comando.ExecuteNonQuery());
        }

        /// <summary>
        /// Runs the statements of sql in one transaction: when one fails, none of them stands.
        /// </summary>
        public void execTransacao(string sql, string banco)
        {
            Executar(sql, banco, comando =>
            {
                using (DbTransaction transacao = comando.Connection.BeginTransaction())
                {
                    comando.Transaction = transacao;
                    comando.ExecuteNonQuery();
                    transacao.Commit();
                }
            });
        }

        private void Executar(string sql, string banco, Action<DbCommand> acao)
        {
            List<KeyValuePair<string, object>> valores = parametros;
            parametros = new List<KeyValuePair<string, object>>();
            try
            {
                ConnectionStringSettings config = ConfigurationManager.ConnectionStrings[banco]
                    ?? throw new ConfigurationErrorsException("Conexão não configurada: " + banco);
                using (DbConnection conexao = DbProviderFactories.GetFactory(config.ProviderName).CreateConnection())
                {
                    conexao.ConnectionString = config.ConnectionString;
                    conexao.Open();
                    using (DbCommand comando = conexao.CreateCommand())
                    {
                        comando.CommandText = sql;
                        foreach (KeyValuePair<string, object> valor in valores)
                        {
                            DbParameter parametro = comando.CreateParameter();
                            parametro.ParameterName = valor.Key;
                            parametro.Value = valor.Value;
                            comando.Parameters.Add(parametro);
                        }
                        acao(comando);
                    }
                }
            }
            catch (Exception ex)
            {
                Erros.Add(ex.Message);
            }
        }
    }
}
