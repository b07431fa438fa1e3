/*
 * Each test builds an Ambiente, seeds rows into the named databases, runs the built program as a
 * child process with one job name, then checks the exit code and the rows the job left. Results
 * are read back through Texto, so an expected string is values joined by '|' and rows by "; ",
 * with dots as the decimal mark. Every test owns a fresh folder and databases that are disposed
 * when its using block ends, so tests do not see each other's rows. The fixed-width builders
 * Pedido and ItemPedido, the key Chave and Documento shape the queue rows that some jobs parse.
 */
using System.Text;
using Xunit;

namespace Integrator.Tests;

/// <summary>
/// One test a job: rows in the stand-in databases, the job run from the program's start, and what
/// it wrote.
/// </summary>
public class JobsTests
{
    /// <summary>
    /// An unknown job name and margem without its database and date must both end with exit code 1
    /// and the usage text.
    /// </summary>
    [Fact]
    public void Um_job_desconhecido_ou_margem_sem_data_mostra_o_uso()
    {
        using Ambiente a = new();
        (int codigo, string saida) = a.Rodar("inexistente");
        Assert.Equal(1, codigo);
        Assert.StartsWith("Uso: Integrator <tabelas|", saida);
        // Comparing the whole tuple shows margem without arguments prints exactly what the unknown
        // job printed.
        Assert.Equal((1, saida), a.Rodar("margem"));
    }

    [Fact]
    public void Tabelas_grava_os_registros_da_fila_no_armazem()
    {
        using Ambiente a = new();
        // The two familia rows share key 10, so the later description must win. The row for a
        // table with no handler and the row without its key field test the two ways a row can fail
        // to be written.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-integrar-tabelas] (tabela, Situacao, dados) VALUES "
            + "('familia', 1, 'fm-codigo=10|descricao=Peixe'), ('fam-comerc', 1, 'fm-cod-com=1020|descricao=Granel'), "
            + "('deposito', 1, 'cod-depos=ALM'), ('familia', 1, 'fm-codigo=10|descricao=Peixe Congelado'), "
            + "('sem-tratador', 1, 'x=1'), ('familia', 1, 'descricao=Sem chave')");

        // Exit code 0 even though one queue row failed, so a bad row does not fail the run.
        Assert.Equal(0, a.Rodar("tabelas").Codigo);

        Assert.Equal("10|Peixe Congelado", a.Texto("sqlserver", "SELECT fmCodigo, descricao FROM ldp_familia"));
        Assert.Equal("1020|Granel", a.Texto("sqlserver", "SELECT fmCodCom, descricao FROM ldp_fam_comerc"));
        Assert.Equal("ALM", a.Texto("sqlserver", "SELECT codDepos FROM ldp_deposito"));
        // Only the sixth row is left, marked Situacao 2 with the error text; the five others,
        // including the one with no handler, are gone from the queue.
        Assert.Equal("6|2|ldp_familia: campo-chave 'fm-codigo' ausente em dados",
            a.Texto("ems2espe.sqlserver", "SELECT ID, Situacao, Erro FROM [ld-integrar-tabelas]"));
    }

    [Fact]
    public void Alerta_manda_um_email_so_acima_de_500_registros_na_fila()
    {
        using Ambiente a = new();
        // The recursive CTE inserts exactly 500 rows, numbered 1 to 500, at the limit where no
        // email may go out yet.
        a.Sql("ems2espe.sqlserver", "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 500) "
            + "INSERT INTO [ld-integrar-tabelas] (tabela, Situacao, dados) SELECT 'familia', 1, 'fm-codigo=' || i FROM n");
        // The run leaves each email as an .eml file in this folder under its working directory, so
        // the test can read it.
        string pasta = Path.Combine(a.Pasta, "dados", "email");

        Assert.Equal(0, a.Rodar("alerta").Codigo);
        Assert.False(Directory.Exists(pasta));

        // One more row gives 501, the first count above the limit.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-integrar-tabelas] (tabela, Situacao, dados) VALUES ('familia', 1, 'fm-codigo=0')");
        Assert.Equal(0, a.Rodar("alerta").Codigo);
        string email = File.ReadAllText(Assert.Single(Directory.GetFiles(pasta, "*.eml")));
        Assert.Contains("To: suporte.ti1@empresa.example", email);
        Assert.Contains("Subject: Acumulo de registros na integracao", email);
        // The body starts after the first blank line and is base64 split across lines. Split() on
        // whitespace and Concat rejoin the pieces before they are decoded as UTF-8.
        string corpo = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(email.Split("\r\n\r\n", 2)[1].Split())));
        Assert.StartsWith("Registros acumulados na integracao: 501<br/>", corpo);
    }

    [Fact]
    public void Wms_envia_produtos_clientes_e_fornecedores()
    {
        using Ambiente a = new();
        // Only 1001 should reach the WMS: 7001, the group 50 item 1005 and 1006 with cod-obsoleto
        // 4 test the three exclusions.
        a.Sql("ems2cad.sqlserver", "INSERT INTO item ([it-codigo], narrativa, [ge-codigo], [cod-obsoleto]) VALUES "
            + "('1001', 'Camarão Cinza Descascado Congelado Pacote de 500 gramas', 70, 1), ('7001', 'Fora da faixa', 70, 1), "
            + "('1005', 'Grupo 50', 50, 1), ('1006', 'Obsoleto', 70, 4);"
            + "INSERT INTO [bc-ext-item] VALUES ('1001', '7891234567890');"
            + "INSERT INTO [item-caixa] VALUES ('1001', 'CA', 10);"
            + "INSERT INTO embalag VALUES ('CA', 'CAIXA', 0.5, 'CX=10KG PAPELAO PARDO');"
            + "INSERT INTO [it-carac-tec] ([it-codigo], [cd-folha], [cd-comp], [vl-result]) VALUES ('1001', 'MKT', 'validade', 12);"
            + "INSERT INTO emitente ([cod-emitente], cgc, [ins-estadual], [nome-emit], endereco, bairro, cidade, estado, telefone, cep, natureza, identific) VALUES "
            + "(10, '12345678000199', 'IE10', 'Cliente PJ', 'Rua A', 'Centro', 'Itajaí', 'SC', '4733330000', '88300000', 2, 1), "
            + "(20, '98765432000155', 'IE20', 'Fornecedor PJ', 'Rua D', 'Bairro D', 'Navegantes', 'SC', '', '88370000', 2, 2), "
            + "(21, '', '', 'Fornecedor sem CPF', '', '', '', 'SC', '', '0', 1, 2)");
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-ext-item] ([it-codigo], [caixas-pallet]) VALUES ('1001', 40), ('7001', 1), ('1005', 1), ('1006', 1)");

        Assert.Equal(0, a.Rodar("wms").Codigo);

        // The description is the narrative's first 50 characters. QtPesoBruto 10.5 = 10 kg in the
        // box plus 0.5 of packaging, the package text is its first 15 characters with '=' shown as
        // ':', and 360 days come from a validity of 12.
        Assert.Equal("1001|Camarão Cinza Descascado Congelado Pacote de 500 g|CX|40|10|10.5|7891234567890|CX:10KG PAPELAO|360|1",
            a.Texto("wms", "SELECT CdProduto, DsProduto, CdUnidadeMedida, QtUM2, QtPesoLiquido, QtPesoBruto, NrCodigoBarras1, "
                + "DsEmbalagemUM1, nrDiasValidade, inAtivo FROM ProdutosWMS"));
        // Emitente 10, with identific 1, goes to ClienteFinal, while 20 and 21 go to the supplier
        // check, where 21 has no CGC.
        Assert.Equal("12345678000199|IE10|Cliente PJ|SC|88300000", a.Texto("wms", "SELECT CdCNPJ, CdIE, DsNome, CdUF, CdCEP FROM ClienteFinal"));
        Assert.Equal("20|1|98765432000155|Fornecedor PJ|4208203", a.Texto("wms", "SELECT CdAlternativo, InTipoPessoa, CdCGC, DsRazao, CdIBGE FROM Clientes"));
        // The EDI tables must stay empty, so the job writes straight to the main WMS tables.
        Assert.Equal("0|0|0", a.Texto("wms", "SELECT (SELECT COUNT(*) FROM EDIProdutosWMS), (SELECT COUNT(*) FROM EDIClienteFinal), "
            + "(SELECT COUNT(*) FROM EDIClientes)"));
    }

    [Fact]
    public void Obsoletos_desativa_no_wms_o_item_obsoleto()
    {
        using Ambiente a = new();
        // 1001 carries 4 where 1002 carries 1, matching the cod-obsoleto 4 that the wms test
        // excludes.
        a.Sql("sqlserver", "INSERT INTO ldp_item VALUES ('1001', 70, 4), ('1002', 65, 1)");
        a.Sql("wms", "INSERT INTO ProdutosWMS (CdProduto, inAtivo) VALUES ('1001', 1), ('1002', 1)");

        Assert.Equal(0, a.Rodar("obsoletos").Codigo);

        Assert.Equal("1001|0; 1002|1", a.Texto("wms", "SELECT CdProduto, inAtivo FROM ProdutosWMS ORDER BY CdProduto"));
    }

    /// <summary>
    /// Widths are 12, 19, 10, 10, 10, 10, 10 and 9, for 90 characters. Numbers use a comma decimal
    /// mark and the date is dd/MM/yyyy, and embarque expects both converted.
    /// </summary>
    public const string Pedido = "000000012345" + "12345678000199     " + "10/12/2026" + "        20" + "   1500,50" + "     210,5"
        + "       200" + "000000555";

    public static string ItemPedido(int item, string produto, string quantidade)
    {
        // Order 12 wide, item 9, product 16, quantity 10 and price 10, then the two-letter unit:
        // 59 characters.
        return "000000012345" + item.ToString().PadLeft(9) + produto.PadRight(16) + quantidade.PadLeft(10) + "     75,00" + "KG";
    }

    [Fact]
    public void Embarque_envia_o_pedido_ao_wms_uma_so_vez()
    {
        using Ambiente a = new();
        a.Sql("wms", "INSERT INTO ProdutosWMS (CdProduto, inAtivo) VALUES ('1002', 1)");
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-integrar-wms] (Tabela, Situacao, dados) VALUES ('pedido', 1, @p0), "
            + "('item-pedido', 1, @p1), ('item-pedido', 1, @p2)", Pedido, ItemPedido(1, "1002", "20"), ItemPedido(2, "1002", "4,5"));

        Assert.Equal(0, a.Rodar("embarque").Codigo);

        // The date 10/12/2026 becomes 2026-12-10, "1500,50" becomes 1500.5, and "000000555" ends
        // as plan 555.
        Assert.Equal("000000012345|12345678000199|2026-12-10|20|1500.5|210.5|200|555", a.Texto("wms",
            "SELECT CdPedido, CdCnpjClienteFinal, DtEmissao, QtPedido, VlPedido, QtPesoBruto, QtPesoLiquido, dsPlanoCliente FROM programacaoSaidas"));
        // Quantity "4,5" arrives as 4.5, so comma decimals work in item rows too.
        Assert.Equal("1|1002|20|KG|75; 2|1002|4.5|KG|75", a.Texto("wms",
            "SELECT CdItemPedido, CdProduto, QtItemPedido, CdUM, VlUnitarioItem FROM itensProgramacaoSaidas ORDER BY CdItemPedido"));
        Assert.Equal("0|0|0", a.Texto("wms", "SELECT (SELECT COUNT(*) FROM EDIPedidoWMS), (SELECT COUNT(*) FROM EDIItemPedidoWMS), "
            + "(SELECT COUNT(*) FROM programacaoSaidas WHERE CdPedido <> '000000012345')"));
        // Queue rows that were sent are deleted, not just marked.
        Assert.Equal("", a.Texto("ems2espe.sqlserver", "SELECT * FROM [ld-integrar-wms]"));

        // The same shipment again, known by its plan number.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-integrar-wms] (ID, Tabela, Situacao, dados) VALUES (9, 'pedido', 1, @p0)", Pedido);
        // The run still exits 0 when the plan was already sent.
        Assert.Equal(0, a.Rodar("embarque").Codigo);
        // The repeated plan is kept with Situacao 2 and this error text, and no second order is
        // written.
        Assert.Equal("9|2|DEBUGAR", a.Texto("ems2espe.sqlserver", "SELECT ID, Situacao, Erro FROM [ld-integrar-wms]"));
        Assert.Equal(1L, a.Ler("wms", "SELECT COUNT(*) FROM programacaoSaidas")[0][0]);
    }

    [Fact]
    public void Retorno_devolve_ao_erp_as_quantidades_somadas()
    {
        using Ambiente a = new();
        // The first two rows share order, shipment and item, so they must be added together. The
        // 400 row, whose last value is 1, tests that rows already imported are skipped.
        a.Sql("wms", "INSERT INTO ediHeaderRetornoDaldeno VALUES (500, 12345, 12345, '1002', 10, 10.6, 10, 0), "
            + "(500, 12345, 12345, '1002', 10, 10.4, 10, 0), (500, 12345, 12345, '1003', 4.5, 4.5, 4.5, 0), (400, 1, 1, '1002', 1, 1, 1, 1)");

        Assert.Equal(0, a.Rodar("retorno").Codigo);

        // 10 + 10 = 20, 10.6 + 10.4 = 21 and 10 + 10 = 20, each stamped with the run's date.
        Assert.Equal($"500|12345|12345|1002|20|21|20|{DateTime.Today:yyyy-MM-dd}; 500|12345|12345|1003|4.5|4.5|4.5|{DateTime.Today:yyyy-MM-dd}",
            a.Texto("ems2espe.sqlserver", "SELECT * FROM [ld-retorno-embarque-wms] ORDER BY [it-codigo]"));
        // All four source rows end flagged as imported, including the two that were summed.
        Assert.Equal("1|1|1|1", a.Texto("wms", "SELECT group_concat(ImportadoParaDatasul, '|') FROM ediHeaderRetornoDaldeno"));
    }

    [Fact]
    public void Margem_calcula_a_margem_de_contribuicao_da_linha()
    {
        using Ambiente a = new();
        DadosMargem.Preparar(a);
        // VELHA, five days back, falls inside the window from Inicio and must be deleted. ANTIGA,
        // from 2020, lies before it and must stay.
        a.Sql("sqlserver", "INSERT INTO ldp_ld_ext_it_nota_fisc (NrNotaFis, DtEmisNota) VALUES ('ANTIGA', '2020-01-01'), ('VELHA', @p0)",
            DateTime.Today.AddDays(-5).ToString("yyyy-MM-dd"));

        Assert.Equal(0, a.Rodar("margem", "sqlserver", DadosMargem.Inicio).Codigo);

        Assert.Equal("400|100|50|29.4|20|70|16.5|76|10|50|178.1|807.5|22.0557", a.Texto("sqlserver", DadosMargem.Resultado));
        Assert.Equal("40|10|20|25|30|10", a.Texto("sqlserver",
            "SELECT DFMatriz, DFRegional, Armazenagem, PercCresc, PercRoyalty, PercDescAdd FROM ldp_ld_ext_it_nota_fisc WHERE NrNotaFis = '0001001'"));
        Assert.Equal("0001001; ANTIGA", a.Texto("sqlserver", "SELECT NrNotaFis FROM ldp_ld_ext_it_nota_fisc ORDER BY NrNotaFis"));
        // The work table the job uses is empty again after the run.
        Assert.Equal("", a.Texto("sqlserver", "SELECT * FROM ldp_ld_ext_it_nota_fisc_temp"));

        // From a start before 2011, a line before 2011 stays as it was and is not copied in again.
        DadosMargem.Linha(a, "0000900", "1002");
        a.Sql("ems2mov.sqlserver", "UPDATE [nota-fiscal] SET [dt-emis-nota] = '2010-06-01' WHERE [nr-nota-fis] = '0000900';"
            + "UPDATE [it-nota-fisc] SET [dt-emis-nota] = '2010-06-01' WHERE [nr-nota-fis] = '0000900'");
        // The target already holds 0000900, so the check shows it is neither deleted nor copied a
        // second time.
        a.Sql("sqlserver", "INSERT INTO ldp_ld_ext_it_nota_fisc (NrNotaFis, DtEmisNota) VALUES ('0000900', '2010-06-01')");
        Assert.Equal(0, a.Rodar("margem", "sqlserver", "01/06/2010").Codigo);
        // The start date is before 2010-06-01, yet 0000900 appears once and ANTIGA has been
        // removed.
        Assert.Equal("0000900; 0001001", a.Texto("sqlserver", "SELECT NrNotaFis FROM ldp_ld_ext_it_nota_fisc ORDER BY NrNotaFis"));
    }

    [Fact]
    public void Site_publica_familias_linhas_e_produtos()
    {
        using Ambiente a = new();
        // Slugs are checked from these names: "Peixe Inteiro/Cong." must become
        // "peixe-inteiro-cong-".
        a.Sql("sqlserver", "INSERT INTO ldp_familia VALUES ('15100', 'Peixe Inteiro/Cong.'); INSERT INTO ldp_fam_comerc VALUES ('1020', 'Granel')");
        // 1003, with cod-obsoleto 2, has a description too, so its absence from cms_produto tests
        // the obsolete filter.
        a.Sql("ems2cad.sqlserver", "INSERT INTO item ([it-codigo], [ge-codigo], [cod-obsoleto], [fm-codigo], [fm-cod-com]) VALUES "
            + "('1002', 65, 1, '15100', '1020'), ('1003', 70, 2, '15100', '1020');"
            + "INSERT INTO [it-carac-tec] ([it-codigo], [cd-folha], [cd-comp], observacao) VALUES ('1002', 'MKT', 'descrica', 'Filé de Tilápia 1/2'), "
            + "('1002', 'MKT', 'codinter', 'TIL-01'), ('1002', 'MKT', 'marca', 'MARCA'), ('1002', 'MKT', 'INPorcao', '100 g'), "
            + "('1003', 'MKT', 'descrica', 'Obsoleto');"
            + "INSERT INTO [it-msg-carac] VALUES ('1002', 'MKT', 'caract', 'Textura firme')");

        Assert.Equal(0, a.Rodar("site").Codigo);

        Assert.Equal("15100|Peixe Inteiro/Cong.|peixe-inteiro-cong-|1", a.Texto("tag", "SELECT id, nome, abreviacao, published FROM cms_produto_especie"));
        Assert.Equal("1020|Granel|A|granel", a.Texto("tag", "SELECT id, nome, tipo, abreviacao FROM cms_produto_linha"));
        // The product slug drops accents and the '/' of "1/2", and the text from it-msg-carac
        // becomes the description.
        Assert.Equal("1002|Filé de Tilápia 1/2|file-de-tilapia-12|Textura firme|TIL-01|MARCA|PEIXES|0|1020|15100", a.Texto("tag",
            "SELECT pro_codigo, nome, abreviacao, descricao, pro_cod_interno, mar_codigo, pro_tipo_pescado, published, linha_id, especie_id FROM cms_produto"));
        // The sodium field the item lacks comes out as an empty string.
        Assert.Equal("1002|100 g|", a.Texto("tag", "SELECT pro_codigo, pro_in_porcao, pro_in_sodio FROM cms_produto_nutricional"));
    }

    /// <summary>
    /// 44 characters, the width of the blank run that the nfe test expects it to fill in char-2.
    /// </summary>
    public const string Chave = "42261206345926000103550010000012341000012345";

    [Fact]
    public void Nfe_devolve_protocolo_e_chave_ao_erp()
    {
        using Ambiente a = new();
        // 3 has no protocol yet and 4 no invoice in the ERP: both wait for a later run.
        a.Sql("nfepack", "INSERT INTO INTERF_NFE VALUES (1, 1234, 1, '06345926000103', @p0, 6, @p1), (2, 1235, 1, '06345926000103', @p0, 5, @p1), "
            + "(3, 1236, 1, '06345926000103', @p0, 6, @p1), (4, 1237, 1, '06345926000103', @p0, 6, @p1);"
            + "INSERT INTO ITEM_LOTE_NFE VALUES (1, 135260000123456), (4, 135260000123457)", Chave, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
        // char-1 is 117 blanks and "fim", and char-2 is "XX", 44 blanks and "RESTO", so the test
        // can see exactly which columns the job writes.
        a.Sql("mov2mult.sqlserver", "INSERT INTO [nota-fiscal] ([cod-estabel], [nr-nota-fis], serie, [char-1], [char-2]) "
            + "VALUES ('91', '0001234', '1', printf('%120s', 'fim'), 'XX' || printf('%44s', '') || 'RESTO');"
            + "INSERT INTO [sit-nf-eletro] VALUES ('91', '1', '0001234', 1)");

        Assert.Equal(0, a.Rodar("nfe").Codigo);

        // The 15-digit protocol lands after 96 blanks and before the last 9 characters, while the
        // key replaces the 44 blanks and keeps "XX" and "RESTO".
        Assert.Equal($"{new string(' ', 96)}135260000123456{new string(' ', 6)}fim|XX{Chave}RESTO",
            a.Texto("mov2mult.sqlserver", "SELECT [char-1], [char-2] FROM [nota-fiscal]"));
        // The ERP's electronic invoice status moves from 1 to 3.
        Assert.Equal("3", a.Texto("mov2mult.sqlserver", "SELECT [idi-sit-nf-eletro] FROM [sit-nf-eletro]"));
        // Only row 1, with both a protocol and an ERP invoice, is recorded as processed.
        Assert.Equal("1", a.Texto("nfepack", "SELECT * FROM NFE_PROC"));
    }

    public static Dictionary<string, object> Documento(string numero, params (string Coluna, object Valor)[] valores)
    {
        // These four columns key the header, its items and its installment and tax rows, so the
        // rows of one document share them. Tuples given later override them.
        Dictionary<string, object> linha = new() { ["serieDocto"] = "1", ["nroDocto"] = numero, ["codEmitente"] = 20, ["natOperacao"] = "1102" };
        foreach ((string coluna, object valor) in valores)
            linha[coluna] = valor;
        return linha;
    }

    [Fact]
    public void Conector_leva_um_documento_ao_erp_por_vez()
    {
        using Ambiente a = new();
        // The apostrophe in "D'AGUA" tests quoting on the way to the ERP, and "sim" must become 1.
        a.Preencher("sqlserver", "ldp_ld_integrar_docum_est", Documento("000123", ("totValor", 1500.5), ("observacao", "D'AGUA"), ("nff", "sim")));
        a.Preencher("sqlserver", "ldp_ld_integrar_docum_est", Documento("000124"));
        a.Preencher("sqlserver", "ldp_ld_integrar_item_doc_est", Documento("000123", ("itCodigo", "1002"), ("sequencia", 10), ("quantidade", 4.5), ("dtValiLote", "2027-01-31")));
        // An explicit null for numeroOrdem must stay null, unlike the item above, where Preencher
        // gives 0.
        a.Preencher("sqlserver", "ldp_ld_integrar_item_doc_est", Documento("000123", ("itCodigo", "1003"), ("sequencia", 20), ("quantidade", 100), ("numeroOrdem", null)));
        a.Preencher("sqlserver", "ldp_ld_integrar_item_doc_est", Documento("000124", ("itCodigo", "1002"), ("sequencia", 10)));
        a.Preencher("sqlserver", "ldp_ld_integrar_dupli_apagar", Documento("000123", ("parcela", "1"), ("vlAPagar", 1500.5)));
        a.Preencher("sqlserver", "ldp_ld_integrar_dupli_imp", Documento("000123", ("parcela", "1"), ("aliquota", "1,5")));

        // Both documents are queued, but one run takes only 000123.
        Assert.Equal(0, a.Rodar("conector").Codigo);

        Assert.Equal("000123|1500.5|D'AGUA|1", a.Texto("ems2espe.sqlserver", "SELECT [nro-docto], [tot-valor], observacao, nff FROM [ld-integrar-docum-est]"));
        // The second item's lot date is Preencher's default, and its null order stays empty.
        Assert.Equal("1002|10|4.5|2027-01-31|0; 1003|20|100|2026-12-01|", a.Texto("ems2espe.sqlserver",
            "SELECT [it-codigo], sequencia, quantidade, [dt-vali-lote], [numero-ordem] FROM [ld-integrar-item-doc-est] ORDER BY sequencia"));
        Assert.Equal("000123|1|1500.5", a.Texto("ems2espe.sqlserver", "SELECT [nro-docto], parcela, [vl-a-pagar] FROM [ld-integrar-dupli-apagar]"));
        // The tax rate stays the text "1,5", with no conversion.
        Assert.Equal("000123|1,5", a.Texto("ems2espe.sqlserver", "SELECT [nro-docto], aliquota FROM [ld-integrar-dupli-imp]"));
        // 000124 is still waiting in the header and item tables, and the installment tables are
        // emptied.
        Assert.Equal("000124|000124||", a.Texto("sqlserver", "SELECT (SELECT group_concat(nroDocto) FROM ldp_ld_integrar_docum_est), "
            + "(SELECT group_concat(nroDocto) FROM ldp_ld_integrar_item_doc_est), (SELECT group_concat(nroDocto) FROM ldp_ld_integrar_dupli_apagar), "
            + "(SELECT group_concat(nroDocto) FROM ldp_ld_integrar_dupli_imp)"));
    }
}
