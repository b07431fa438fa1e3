using System.Collections;
using System.Data;

namespace dba
{
    /// <summary>
    /// Runs SQL on one of the ERP's Progress databases: the connection named db.banco in App.config
    /// (ems2espe.sqlserver, for example). Every call runs on that connection, whatever db and banco
    /// it is given. Erro holds the errors of the last call only.
    /// </summary>
    public class DbAcessoProgress
    {
        private DbAcesso dbAcess = new DbAcesso();
        private string conexao;

        // Every caller passes false, true; the two flags are kept as they are given.
        public DbAcessoProgress(string db, bool flag1, bool flag2, string banco)
        {
            conexao = db + "." + banco;
        }

        public ArrayList Erro
        {
            get { return dbAcess.Erros; }
        }

        /// <summary>
        /// As DbAcesso.addParam. ODBC takes the values in order, one for each ? of the statement.
        /// </summary>
        public void addParam(string nome, object valor)
        {
            dbAcess.addParam(nome, valor);
        }

        /// <summary>
        /// Runs a query, or an UPDATE or DELETE, and returns its rows as in DbAcesso.execSql.
        /// </summary>
        public DataSet ExecSql(string sql, string db, string banco)
        {
            Erro.Clear();
            return dbAcess.execSql(sql, conexao);
        }

        public void Update(string sql, string db, string banco)
        {
            Erro.Clear();
            dbAcess.execQueryUpdate(sql, conexao);
        }
    }
}
