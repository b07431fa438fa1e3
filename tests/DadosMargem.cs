/*
 * Seeds one invoice line of item 1002 into the ERP databases for the margem job, with the cost,
 * tax, order, shipment and DF rows it reads. It also has helpers to add more invoices and items on
 * the same date, so a test can change one input at a time and compare against the base line.
 * Preparar must run first, because Linha's default order, shipment and customer and item 1002
 * exist only through the rows it writes.
 */
namespace Integrator.Tests;

/// <summary>
/// One invoice line of item 1002 (group 65, 2 kg) for the margem job, with every source of cost and
/// tax it reads. Computed by hand, the line's figures are: cost (300 + 50 + 50) / 100 × 100 = 400,
/// freight 0.5 × 200 kg = 100, logistics 0.25 × 200 = 50, discount 2 % = 20, commission 3 % of
/// (1000 − 20) = 29.4, presumed ICMS 7 % = 70, PIS 16.5, Cofins 76, other taxes 10, DF 0.25 × 200 =
/// 50, Lucro 178.1, ROL 807.5 and Margem 22.0557.
/// </summary>
public static class DadosMargem
{
    /// <summary>
    /// Four days back, so the invoice falls inside the window that opens at Inicio and after the
    /// 2020-01-01 start of the DF and storage rows.
    /// </summary>
    public static readonly DateTime Emissao = DateTime.Today.AddDays(-4);
    /// <summary>
    /// Ten days back in dd/MM/yyyy, the form in which the job takes its start date as an argument.
    /// JobsTests expects rows dated from here on to be rebuilt and older ones kept.
    /// </summary>
    public static readonly string Inicio = DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy");

    /// <summary>
    /// Margem is rounded to four places so the text comparison is exact. The base figures fit ROL =
    /// 1000 − 70 − 16.5 − 76 − 10 − 20 = 807.5, Lucro = 807.5 − 400 − 100 − 50 − 29.4 − 50 = 178.1
    /// and Margem = 178.1 / 807.5 × 100.
    /// </summary>
    public const string Resultado = "SELECT CustoTotal, Frete, Logistica, Comissao, DescFin, ICMS, PIS, Cofins, OutrosImpostos, "
        + "DF, Lucro, ROL, round(Margem, 4) FROM ldp_ld_ext_it_nota_fisc WHERE NrNotaFis = '0001001'";

    public static void Preparar(Ambiente a)
    {
        // Dates are written as yyyy-MM-dd text, the same form the tests use when they write dates
        // by hand.
        string data = Emissao.ToString("yyyy-MM-dd");
        // The header ties the line to shipment 555, order 12345, customer 10 and representative
        // 220, the keys under which the freight, logistics and commission rows below are filed.
        a.Sql("ems2mov.sqlserver", "INSERT INTO [nota-fiscal] ([cod-estabel], [nr-nota-fis], serie, [cod-emitente], [cod-rep], "
            + "[cod-canal-venda], [vl-comis-nota], [vl-tot-nota], estado, [no-ab-reppri], [nome-ab-reg], [cdd-embarq], [dt-emis-nota], "
            + "[nr-pedcli]) VALUES ('1', '0001001', '1', 10, 220, 1, 0.03, 1000, 'SP', 'REP1', 'SUL', 555, @p0, '12345')", data);
        // 100 units of an item of 2 kg net give the 200 kg that freight, logistics, DF and storage
        // are multiplied by. vl-icms-it 120 is the invoice ICMS, which MargemTests shows only
        // series 91 uses.
        a.Sql("ems2mov.sqlserver", "INSERT INTO [it-nota-fisc] ([cod-estabel], [nr-nota-fis], serie, [nr-seq-fat], [it-codigo], "
            + "[dt-emis-nota], [nat-operacao], [nr-pedcli], [vl-merc-liq], [qt-faturada], [nome-ab-cli], [nr-seq-ped], [cd-trib-icm], "
            + "[vl-icms-it]) VALUES ('1', '0001001', '1', 10, '1002', @p0, '5101', '12345', 1000, 100, 'CLI10', 10, 1, 120)", data);
        a.Sql("ems2mov.sqlserver", "INSERT INTO [movto-estoq] VALUES ('1002', 22, @p0, '1', 100, 300, 50, 50)", data);
        // The customer's value starts after 1069 blank characters and the representative's 'N'
        // after 999, so each sits at a fixed position in its padded field. natur-oper's 1.65 and
        // 7.6 give PIS 16.5 and Cofins 76 on 1000.
        a.Sql("ems2cad.sqlserver", "INSERT INTO emitente ([cod-emitente], [nome-emit], [char-1]) VALUES (10, 'Cliente', printf('%1069s', '') || '2,50');"
            + "INSERT INTO item ([it-codigo], [preco-base], [ge-codigo], [fm-cod-com], [fm-codigo], [peso-liquido], [char-2], [class-fiscal]) "
            + "VALUES ('1002', 5, 65, '1020', '15100', 2, '', '03038900');"
            + "INSERT INTO repres VALUES (220, 'REP1', 5, printf('%999s', '') || 'N');"
            + "INSERT INTO comissao VALUES (220, 'SUL', 1, 3);"
            + "INSERT INTO [natur-oper] VALUES ('5101', 1.65, 7.6)");
        // Storage 0.1 × 200 kg = 20, and DF 0.2 and 0.05 per kg give DFMatriz 40 and DFRegional
        // 10. JobsTests expects exactly these figures on the base line.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-ext-ped-venda] VALUES ('12345', 2, 1, 0.25);"
            + "INSERT INTO [ld-seq-emb] VALUES ('12345', 555, 0.5);"
            + "INSERT INTO [ld-ext-repres] VALUES ('REP1', 0, 1, 2);"
            + "INSERT INTO [ld-ext-item] ([it-codigo], [perc-royalt]) VALUES ('1002', 3);"
            + "INSERT INTO [ld-ext-item-uni-estab] VALUES ('1002', '1', 7, 12);"
            + "INSERT INTO [ld-ext-empresa] VALUES (1);"
            + "INSERT INTO [ld-despesa-armazenagem] VALUES ('1', '2020-01-01', 0.1);"
            + "INSERT INTO [ext-emitente] VALUES (10, 1, 2, 3, 4);"
            + "INSERT INTO [ld-df-item] VALUES (1, 2, 3, '1002', '2020-01-01', 0.2, 0.05)");
    }

    /// <summary>
    /// One more invoice (one line), beside the base one, on the same date.
    /// </summary>
    public static void Linha(Ambiente a, string nota, string item, string natureza = "5101", string serie = "1",
        string pedido = "12345", int valor = 1000, int embarque = 555, int cliente = 10)
    {
        // Each added line keeps quantity 100, sequence 10 and representative 220, so only the
        // named arguments differ from the base line.
        string data = Emissao.ToString("yyyy-MM-dd");
        // Parameters bind by position, so here @p6 is the customer and @p2 the invoice total.
        a.Sql("ems2mov.sqlserver", "INSERT INTO [nota-fiscal] ([cod-estabel], [nr-nota-fis], serie, [cod-emitente], [cod-rep], "
            + "[cod-canal-venda], [vl-comis-nota], [vl-tot-nota], estado, [no-ab-reppri], [nome-ab-reg], [cdd-embarq], [dt-emis-nota], "
            + "[nr-pedcli]) VALUES ('1', @p0, @p1, @p6, 220, 1, 0.03, @p2, 'SP', 'REP1', 'SUL', @p3, @p4, @p5)", nota, serie, valor, embarque, data, pedido, cliente);
        // In this statement @p6 is the line's net value, which is always equal to the header
        // total.
        a.Sql("ems2mov.sqlserver", "INSERT INTO [it-nota-fisc] ([cod-estabel], [nr-nota-fis], serie, [nr-seq-fat], [it-codigo], "
            + "[dt-emis-nota], [nat-operacao], [nr-pedcli], [vl-merc-liq], [qt-faturada], [nome-ab-cli], [nr-seq-ped], [cd-trib-icm], "
            + "[vl-icms-it]) VALUES ('1', @p0, @p1, 10, @p2, @p3, @p4, @p5, @p6, 100, 'CLI10', 10, 1, 120)", nota, serie, item, data, natureza, pedido, valor);
    }

    /// <summary>
    /// An item of 2 kg net like 1002, with its own group, family and base price.
    /// </summary>
    public static void Item(Ambiente a, string item, int grupo = 65, string familia = "15100", int precoBase = 5)
    {
        // No cost, tax or DF rows are added, so such an item gets only what the test itself seeds
        // for it.
        a.Sql("ems2cad.sqlserver", "INSERT INTO item ([it-codigo], [preco-base], [ge-codigo], [fm-cod-com], [fm-codigo], [peso-liquido], "
            + "[char-2], [class-fiscal]) VALUES (@p0, @p1, @p2, '1020', @p3, 2, '', '03038900')", item, precoBase, grupo, familia);
    }
}
