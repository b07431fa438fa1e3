/*
 * Runs each integration job against seeded databases and checks the rules it applies: errors kept
 * per row, rows routed between target databases, fields derived for the WMS and the site, and
 * rollback when a write fails. Every test builds a new Ambiente in a using block, seeds rows with
 * Sql or Preencher, runs a job through Rodar and reads results with Texto. The expected strings
 * join columns with | and rows with "; ". Several tests take their payloads and the key from
 * JobsTests.
 */
using Xunit;

namespace Integrator.Tests;

/// <summary>
/// The rules, branches and error paths the jobs rest on, each group in a run of its job.
/// </summary>
public class RegrasTests
{
    [Fact]
    public void Tabelas_cada_linha_com_falha_guarda_o_seu_primeiro_erro()
    {
        using Ambiente a = new();
        // The familia row lacks its key field. The deposito row carries a nome column, but the
        // ldp_deposito table seeded below has only codDepos.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-integrar-tabelas] (tabela, Situacao, dados) VALUES "
            + "('familia', 1, 'descricao=Sem chave'), ('deposito', 1, 'cod-depos=ALM|nome=Almoxarifado')");
        a.Sql("sqlserver", "INSERT INTO ldp_deposito VALUES ('ALM')");

        // The run still ends with code 0 while both rows fail; the failures are kept per row
        // instead.
        Assert.Equal(0, a.Rodar("tabelas").Codigo);

        // The failed row's delete is undone with its insert: the earlier record stays.
        Assert.Equal("ALM", a.Texto("sqlserver", "SELECT codDepos FROM ldp_deposito"));

        // Each failed row keeps its ID, moves to Situacao 2 and stores one message.
        Assert.Equal("1|2|ldp_familia: campo-chave 'fm-codigo' ausente em dados; "
            + "2|2|ldp_deposito: SQLite Error 1: 'table ldp_deposito has no column named nome'.",
            a.Texto("ems2espe.sqlserver", "SELECT ID, Situacao, Erro FROM [ld-integrar-tabelas]"));
    }

    [Fact]
    public void Tabelas_linhas_de_produto_vao_sempre_ao_sqlserver_e_registro_sem_chave_fica_unico()
    {
        using Ambiente a = new();
        // Rows are queued in the cavalo schema, and the run below passes cavalo as the job's
        // second argument.
        a.Sql("ems2espe.cavalo", "INSERT INTO [ld-integrar-tabelas] (tabela, Situacao, dados) VALUES "
            + "('ld-linha', 1, 'cod-gr-linha=1|cod-cat-linha=2|cod-linha=3'), ('ld-categoria-linha', 1, 'cod-gr-linha=1|cod-cat-linha=2'), "
            + "('ld-grupo-valor', 1, 'cod-grupo-valor=4'), ('ld-item-prioritario', 1, 'it-codigo=1002'), ('ld-gerente', 1, 'cod-gerente=5'), "
            + "('param-estoq', 1, 'mes-fech=11'), ('param-estoq', 1, 'mes-fech=12')");

        // The linha, categoria, grupo-valor and item-prioritario rows must land in sqlserver even
        // under this argument.
        Assert.Equal(0, a.Rodar("tabelas", "cavalo").Codigo);

        Assert.Equal("1|2|3|1|2|4|1002", a.Texto("sqlserver", "SELECT * FROM ldp_ld_linha, ldp_ld_categoria_linha, ldp_ld_grupo_valor, ldp_ld_item_prioritario"));
        // The count of 0 shows no ld-linha row reached cavalo. ld-gerente and param-estoq went
        // there. Of the two keyless param-estoq rows only the later value, 12, remains as a single
        // record.
        Assert.Equal("0|5|12", a.Texto("cavalo", "SELECT (SELECT COUNT(*) FROM ldp_ld_linha), (SELECT codGerente FROM ldp_ld_gerente), "
            + "(SELECT group_concat(mesFech) FROM ldp_param_estoq)"));
    }

    [Fact]
    public void Wms_regras_de_unidade_extensao_clientes_e_tipos_de_fornecedor()
    {
        using Ambiente a = new();
        // Item 1002 has no item-caixa row. Item 1003 has a GR box of 5 whose packaging weighs 0.5.
        // Item 1004 gets no ld-ext-item row below.
        a.Sql("ems2cad.sqlserver", "INSERT INTO item ([it-codigo], narrativa, [ge-codigo], [cod-obsoleto]) VALUES "
            + "('1002', 'Tilápia', 65, 1), ('1003', 'Sardinha', 60, 2), ('1004', 'Sem extensão', 70, 1);"
            + "INSERT INTO [item-caixa] VALUES ('1003', 'GR', 5), ('1004', 'GR', 5);"
            + "INSERT INTO embalag VALUES ('GR', 'GRANEL', 0.5, 'GRANEL');"
            + "INSERT INTO [it-carac-tec] ([it-codigo], [cd-folha], [cd-comp], [vl-result]) VALUES ('1002', 'MKT', 'validade', 90);"
            + "INSERT INTO emitente ([cod-emitente], cgc, [ins-estadual], [nome-emit], endereco, bairro, cidade, estado, telefone, cep, natureza, identific) VALUES "
            + "(11, '', 'IE11', 'Cliente Estrangeiro', 'Av B', 'Centro', 'Buenos Aires', 'EX', '', '0', 3, 1), "
            + "(21, '12345678909', '', 'Fornecedor PF', 'Rua E', '', '', 'SC', '', '0', 1, 2), "
            + "(22, '', '', 'Fornecedor Exterior', '', '', '', '', '', '0', 3, 2), (5971, '11111111000111', '', 'Excluído', '', '', '', '', '', '0', 2, 2)");
        // Only 1002 and 1003 get ld-ext-item rows, and 1004 is absent from ProdutosWMS in the
        // result.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-ext-item] ([it-codigo], [caixas-pallet]) VALUES ('1002', 60), ('1003', 30)");

        Assert.Equal(0, a.Rodar("wms").Codigo);

        // For 1002, net and gross weight are both 1 with no packaging, and the validity of 90
        // comes from it-carac-tec. For 1003, net is the box quantity 5 and gross is 5 + 0.5 = 5.5.
        // With no validity row it reads 0.
        Assert.Equal("1002|KG|1|1||90; 1003|KG|5|5.5|GRANEL|0", a.Texto("wms",
            "SELECT CdProduto, CdUnidadeMedida, QtPesoLiquido, QtPesoBruto, DsEmbalagemUM1, nrDiasValidade FROM ProdutosWMS ORDER BY CdProduto"));
        // Client 11 is written with its code in CdCNPJ. IE, address and UF come out blank although
        // IE11 and the address were seeded.
        Assert.Equal("11||Cliente Estrangeiro||", a.Texto("wms", "SELECT CdCNPJ, CdIE, DsNome, DsEndereco, CdUF FROM ClienteFinal"));
        // Emitente 21 (natureza 1) gets type 0 and its document in CdCPF. Emitente 22 (natureza 3)
        // gets type 2 and its own code as foreign document. Emitentes 11 and 5971 do not appear.
        Assert.Equal("21|0||12345678909|; 22|2|||22", a.Texto("wms",
            "SELECT CdAlternativo, InTipoPessoa, CdCGC, CdCPF, CdDocumentoEstrangeiro FROM Clientes ORDER BY CdAlternativo"));
    }

    [Fact]
    public void Embarque_e_retorno_marcam_a_linha_que_falha()
    {
        using Ambiente a = new();
        // One return row names the product 1002 known to ProdutosWMS. The other names a
        // 17-character code that is not.
        a.Sql("wms", "INSERT INTO ProdutosWMS (CdProduto, inAtivo) VALUES ('1002', 1);"
            + "INSERT INTO ediHeaderRetornoDaldeno VALUES (500, 1, 1, '1002', 1, 1, 1, 0), (500, 1, 1, '12345678901234567', 1, 1, 1, 0)");
        // Both item-pedido rows use the same order and item, so the second collides on the WMS
        // side.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-integrar-wms] (Tabela, Situacao, dados) VALUES ('pedido', 1, @p0), "
            + "('item-pedido', 1, @p1), ('item-pedido', 1, @p2)", JobsTests.Pedido, JobsTests.ItemPedido(1, "1002", "20"), JobsTests.ItemPedido(1, "1002", "5"));

        (int codigo, string saida) = a.Rodar("embarque");
        Assert.Equal(0, codigo);
        // The UNIQUE failure is reported in the output, yet the exit code stays 0.
        Assert.Contains("UNIQUE constraint failed: EDIItemPedidoWMS", saida);
        // Only row 3 is left, marked failed with a pointer to the WMS table. The two rows that
        // went through are gone from the queue.
        Assert.Equal("3|2|Ver tabela WMS", a.Texto("ems2espe.sqlserver", "SELECT ID, Situacao, Erro FROM [ld-integrar-wms]"));
        // The first item's quantity, 20, is kept. The colliding 5 is not written.
        Assert.Equal("1|20", a.Texto("wms", "SELECT CdItemPedido, QtItemPedido FROM itensProgramacaoSaidas"));

        Assert.Equal(0, a.Rodar("retorno").Codigo);
        // The known product is marked 1 and the unknown one 2.
        Assert.Equal("1002|1; 12345678901234567|2", a.Texto("wms", "SELECT CdProduto, ImportadoParaDatasul FROM ediHeaderRetornoDaldeno ORDER BY CdProduto"));
        // Only the row marked 1 is copied to the ERP return table.
        Assert.Equal("1002", a.Texto("ems2espe.sqlserver", "SELECT [it-codigo] FROM [ld-retorno-embarque-wms]"));
    }

    [Fact]
    public void Nfe_com_chave_fora_do_tamanho_nada_grava_e_fica_para_outra_vez()
    {
        using Ambiente a = new();
        // The CNPJ is stored as a number, without its leading zero.
        a.Sql("nfepack", "INSERT INTO INTERF_NFE VALUES (2, 1235, 1, 6345926000286, @p0, 6, @p1), (3, 1236, 1, 6345926000286, @p2, 6, @p1);"
            + "INSERT INTO ITEM_LOTE_NFE VALUES (2, 135260000999999), (3, 135260000999998)",
            JobsTests.Chave.Substring(1), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), JobsTests.Chave);
        a.Sql("mov2mult.sqlserver", "INSERT INTO [nota-fiscal] ([cod-estabel], [nr-nota-fis], serie, [char-1], [char-2]) VALUES ('92', '0001235', '1', 'A', 'B'), "
            + "('92', '0001236', '1', 'A', 'B'); INSERT INTO [sit-nf-eletro] VALUES ('92', '1', '0001235', 1)");

        Assert.Equal(0, a.Rodar("nfe").Codigo);

        // The short key leaves nota 1235 and its sit-nf-eletro state exactly as seeded.
        Assert.Equal("A|B|1", a.Texto("mov2mult.sqlserver", "SELECT [char-1], [char-2], [idi-sit-nf-eletro] FROM [nota-fiscal], [sit-nf-eletro] WHERE [nr-nota-fis] = '0001235'"));
        // A char-2 shorter than the key's end is padded to take it.
        Assert.Equal("B " + JobsTests.Chave, a.Texto("mov2mult.sqlserver", "SELECT [char-2] FROM [nota-fiscal] WHERE [nr-nota-fis] = '0001236'"));
        // Only id 3 reaches NFE_PROC. Row 2 writes nothing.
        Assert.Equal("3", a.Texto("nfepack", "SELECT * FROM NFE_PROC"));
    }

    [Fact]
    public void Conector_transferencia_com_falha_limpa_o_documento_e_registra_o_erro()
    {
        using Ambiente a = new();
        // The document has two items with sequence 10, so the second insert into the ERP item
        // table breaks its unique key.
        a.Preencher("sqlserver", "ldp_ld_integrar_docum_est", JobsTests.Documento("000124"));
        a.Preencher("sqlserver", "ldp_ld_integrar_item_doc_est", JobsTests.Documento("000124", ("itCodigo", "1002"), ("sequencia", 10)));
        a.Preencher("sqlserver", "ldp_ld_integrar_item_doc_est", JobsTests.Documento("000124", ("itCodigo", "1003"), ("sequencia", 10)));
        a.Preencher("sqlserver", "ldp_ld_integrar_dupli_apagar", JobsTests.Documento("000124", ("parcela", "1")));
        a.Preencher("sqlserver", "ldp_ld_integrar_dupli_imp", JobsTests.Documento("000124", ("parcela", "1")));

        (int codigo, string saida) = a.Rodar("conector");

        // Unlike the row-queued jobs, this failure ends the run with code 1.
        Assert.Equal(1, codigo);
        Assert.Contains("UNIQUE constraint failed: ld-integrar-item-doc-est", saida);
        // All four staging tables for the document are emptied, not only the one that failed.
        Assert.Equal("0|0|0|0", a.Texto("sqlserver", "SELECT (SELECT COUNT(*) FROM ldp_ld_integrar_docum_est), (SELECT COUNT(*) FROM ldp_ld_integrar_item_doc_est), "
            + "(SELECT COUNT(*) FROM ldp_ld_integrar_dupli_apagar), (SELECT COUNT(*) FROM ldp_ld_integrar_dupli_imp)"));
        // The error row names the failing staging table and the document number.
        Assert.Equal("1|9999|ldp_ld_integrar_item_doc_est|1|000124", a.Texto("sqlserver", "SELECT * FROM ldp_ld_integrar_b2b_erro"));
        // The item inserted before the failure is taken out of the ERP again.
        Assert.Equal("", a.Texto("ems2espe.sqlserver", "SELECT [it-codigo] FROM [ld-integrar-item-doc-est]"));
    }

    [Fact]
    public void Site_tipo_de_pescado_valor_longo_e_atualizacao_do_produto()
    {
        using Ambiente a = new();
        // The four items differ in fm-codigo. 1002 also gets a corte text longer than 15
        // characters, a classification and a sodium value.
        a.Sql("ems2cad.sqlserver", "INSERT INTO item ([it-codigo], [ge-codigo], [cod-obsoleto], [fm-codigo], [fm-cod-com]) VALUES "
            + "('1002', 65, 1, '15100', '1020'), ('1003', 70, 1, '2100', '1020'), ('1004', 70, 1, '1040', '1020'), ('1005', 70, 1, '3000', '1020');"
            + "INSERT INTO [it-carac-tec] ([it-codigo], [cd-folha], [cd-comp], observacao) VALUES ('1002', 'MKT', 'descrica', 'Tilápia'), "
            + "('1003', 'MKT', 'descrica', 'Camarão'), ('1004', 'MKT', 'descrica', 'Fácil'), ('1005', 'MKT', 'descrica', 'Lula'), "
            + "('1002', 'MKT', 'corte', 'Corte com mais de 15'), ('1002', 'MKT', 'classif', 'Médio'), ('1002', 'MKT', 'INSodio', '50 mg');"
            + "INSERT INTO [it-msg-carac] VALUES ('1002', 'MKT', 'caract', 'Textura firme')");

        Assert.Equal(0, a.Rodar("site").Codigo);
        // The tipo-pescado follows each item's family, and 1002's over-long corte leaves a single
        // space in cor_codigo. Every product starts unpublished.
        Assert.Equal("1002|PEIXES| |Médio|0; 1003|CAMARÕES|||0; 1004|FÁCIL|||0; 1005|MOLUSCOS E OUTROS|||0", a.Texto("tag",
            "SELECT pro_codigo, pro_tipo_pescado, cor_codigo, pro_classifica, published FROM cms_produto ORDER BY pro_codigo"));

        // The published flag is set by hand, to check that the next run keeps it.
        a.Sql("tag", "UPDATE cms_produto SET published = 1 WHERE pro_codigo = '1002'");
        a.Sql("ems2cad.sqlserver", "UPDATE [it-carac-tec] SET observacao = 'Tilápia Filé' WHERE [cd-comp] = 'descrica' AND [it-codigo] = '1002';"
            + "UPDATE [it-carac-tec] SET observacao = '60 mg' WHERE [cd-comp] = 'INSodio'");
        // This second run updates the products that are already there.
        Assert.Equal(0, a.Rodar("site").Codigo);
        // The row keeps id 1 and its published flag. The new name yields the slug tilapia-file,
        // lower case, without accents and joined by a hyphen.
        Assert.Equal("1|Tilápia Filé|tilapia-file|1", a.Texto("tag", "SELECT id, nome, abreviacao, published FROM cms_produto WHERE pro_codigo = '1002'"));
        // The count stays 4, so no product is added twice, and the nutrition row takes the new
        // sodium value.
        Assert.Equal("4|1002|60 mg", a.Texto("tag", "SELECT (SELECT COUNT(*) FROM cms_produto), pro_codigo, pro_in_sodio FROM cms_produto_nutricional WHERE pro_codigo = '1002'"));

        // With no long text and no nutrition facts left, the products are still published.
        a.Sql("ems2cad.sqlserver", "DELETE FROM [it-msg-carac]; DELETE FROM [it-carac-tec] WHERE [cd-comp] LIKE 'IN%';"
            + "INSERT INTO item ([it-codigo], [ge-codigo], [cod-obsoleto], [fm-codigo], [fm-cod-com]) VALUES ('1006', 70, 1, '15100', '1020');"
            + "INSERT INTO [it-carac-tec] ([it-codigo], [cd-folha], [cd-comp], observacao) VALUES ('1006', 'MKT', 'descrica', 'Pescada')");
        Assert.Equal(0, a.Rodar("site").Codigo);
        // Item 1006, added with only a description, is created with that name.
        Assert.Equal("1006|Pescada", a.Texto("tag", "SELECT pro_codigo, nome FROM cms_produto WHERE pro_codigo = '1006'"));
    }
}
