using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;
using Stubs;

namespace Integrator.Tests;

/// <summary>
/// A fresh folder with stand-in databases of its own: the tests put rows there, run the program in
/// it as a user would (dotnet Integrator.dll &lt;job&gt;) and read what it wrote. The databases are
/// the ones App.config names, made from their schema scripts.
/// </summary>
public sealed class Ambiente : IDisposable
{
    public readonly string Pasta = Directory.CreateTempSubdirectory("integrator-").FullName;

    public void Sql(string banco, string sql, params object[] valores)
    {
        using SqliteConnection conexao = Abrir(banco);
        Comando(conexao, sql, valores).ExecuteNonQuery();
    }

    public List<object[]> Ler(string banco, string sql, params object[] valores)
    {
        using SqliteConnection conexao = Abrir(banco);
        using SqliteDataReader leitor = Comando(conexao, sql, valores).ExecuteReader();
        List<object[]> linhas = new();
        while (leitor.Read())
        {
            object[] linha = new object[leitor.FieldCount];
            leitor.GetValues(linha);
            linhas.Add(linha);
        }
        return linhas;
    }

    /// <summary>
    /// The rows as text: values joined by '|', rows by "; ", numbers in the invariant culture.
    /// </summary>
    public string Texto(string banco, string sql, params object[] valores)
    {
        return string.Join("; ", Ler(banco, sql, valores).Select(linha =>
            string.Join("|", linha.Select(valor => Convert.ToString(valor, CultureInfo.InvariantCulture)))));
    }

    /// <summary>
    /// Inserts one row, every column not given filled by its type: 0, '' or a date.
    /// </summary>
    public void Preencher(string banco, string tabela, Dictionary<string, object> valores)
    {
        Dictionary<string, object> linha = new();
        foreach (object[] coluna in Ler(banco, "PRAGMA table_info(" + tabela + ")"))
        {
            string tipo = coluna[2].ToString();
            linha[coluna[1].ToString()] = valores.TryGetValue(coluna[1].ToString(), out object valor) ? valor
                : tipo == "DATE" ? "2026-12-01" : tipo.Contains("INT") || tipo == "REAL" ? 0 : "";
        }
        Sql(banco, "INSERT INTO " + tabela + " (" + string.Join(", ", linha.Keys) + ") VALUES ("
            + string.Join(", ", linha.Keys.Select((_, i) => "@p" + i)) + ")", linha.Values.ToArray());
    }

    /// <summary>
    /// Runs the program with these arguments; its exit code and all it printed.
    /// </summary>
    public (int Codigo, string Saida) Rodar(params string[] argumentos)
    {
        ProcessStartInfo inicio = new("dotnet") { WorkingDirectory = Pasta, RedirectStandardOutput = true, RedirectStandardError = true };
        inicio.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Integrator.dll"));
        foreach (string argumento in argumentos)
            inicio.ArgumentList.Add(argumento);
        using Process processo = Process.Start(inicio);
        Task<string> erros = processo.StandardError.ReadToEndAsync();
        string saida = processo.StandardOutput.ReadToEnd();
        processo.WaitForExit();
        return (processo.ExitCode, saida + erros.Result);
    }

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(Pasta, true);
    }

    private SqliteConnection Abrir(string banco)
    {
        string texto = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Integrator.dll.config"))
            .Descendants("add").Single(a => (string)a.Attribute("name") == banco).Attribute("connectionString").Value;
        DbConnectionStringBuilder partes = new() { ConnectionString = texto };
        partes["Data Source"] = Path.Combine(Pasta, partes["Data Source"].ToString());
        ConexaoSqlite conexao = new() { ConnectionString = partes.ConnectionString };
        conexao.Open();
        return conexao;
    }

    private static SqliteCommand Comando(SqliteConnection conexao, string sql, object[] valores)
    {
        SqliteCommand comando = new(sql, conexao);
        for (int i = 0; i < valores.Length; i++)
            comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
        return comando;
    }
}
