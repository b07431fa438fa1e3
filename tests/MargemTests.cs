using Xunit;

namespace Integrator.Tests;

/// <summary>
/// The margem job's rules, each group in one run beside the base invoice line of DadosMargem.
/// </summary>
public class MargemTests
{
    private static string Rodar(Ambiente a, string colunas)
    {
        Assert.Equal((0, ""), a.Rodar("margem", "sqlserver", DadosMargem.Inicio));
        return a.Texto("sqlserver", "SELECT NrNotaFis, " + colunas + " FROM ldp_ld_ext_it_nota_fisc ORDER BY NrNotaFis");
    }

    [Fact]
    public void Naturezas_series_e_descontos_mudam_as_parcelas_da_margem()
    {
        using Ambiente a = new();
        DadosMargem.Preparar(a);
        a.Sql("ems2cad.sqlserver", "INSERT INTO [natur-oper] VALUES ('5910', 1.65, 7.6)");
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-perc-desc-cliente] VALUES (10, 3), (11, 3); INSERT INTO [ld-ext-ped-venda] VALUES ('67890', -1, 0, 0.25)");
        // notaSGI: no cost, discount, logistics, commission or taxes.
        DadosMargem.Linha(a, "SGI", "1002", natureza: "5910");
        // Series 91: ICMS from the invoice; no order extension, freight, logistics or commission.
        DadosMargem.Linha(a, "S91", "1002", serie: "91", pedido: "");
        // desc-fin -1 on the order: the customer's 3 %.
        DadosMargem.Linha(a, "DESC", "1002", pedido: "67890", embarque: 0);
        // Nothing left after taxes: the margin is 0.
        DadosMargem.Linha(a, "ZERO", "1002", valor: 0);
        // An order without extension of customer 11, who has a discount but no ext-emitente, on an item
        // outside the DF: the customer's 3 % and no additional discount.
        DadosMargem.Item(a, "1040", grupo: 10);
        DadosMargem.Linha(a, "SEMEXT", "1040", pedido: "55555", embarque: 0, cliente: 11);

        Assert.Equal("0001001|400|100|50|29.4|20|70|16.5|76|10|50|178.1|807.5|22.0557|10; "
            + "DESC|400|0|50|29.1|30|70|16.5|76|10|50|268.4|797.5|33.6552|0; "
            + "S91|400|0|0|0|30|120|16.5|76|10|50|297.5|747.5|39.7993|0; "
            + "SEMEXT|0|0|0|29.1|30|120|16.5|76|10|0|718.4|747.5|96.107|0; "
            + "SGI|0|100|0|0|0|0|0|0|0|50|850|1000|85|10; "
            + "ZERO|400|100|50|0|0|0|0|0|0|50|-600|0|0|0",
            Rodar(a, "CustoTotal, Frete, Logistica, Comissao, DescFin, ICMS, PIS, Cofins, OutrosImpostos, DF, Lucro, ROL, round(Margem, 4), PercDescAdd"));
    }

    [Fact]
    public void Custo_vem_do_movimento_ou_das_alternativas_em_ordem()
    {
        using Ambiente a = new();
        DadosMargem.Preparar(a);
        string data = DadosMargem.Emissao.ToString("yyyy-MM-dd");
        foreach (string item in new[] { "1010", "1011", "1012", "1013", "1014" })
            DadosMargem.Item(a, item);
        // A movement without material value sends 1010 to 1012 down the fallbacks; 1014 has none.
        a.Sql("ems2mov.sqlserver", "INSERT INTO [movto-estoq] VALUES ('1010', 22, @p0, '1', 100, 0, 5, 5), ('1011', 22, @p0, '1', 100, 0, 5, 5), "
            + "('1012', 22, @p0, '1', 100, 0, 5, 5); INSERT INTO [item-estab] VALUES ('1011', '1', 2, 1, 1), ('1012', '1', 0, 0, 0)", data);
        // The newest management cost, whatever its date; under 5116 only one valid on the invoice date.
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-custogerencial] VALUES ('1010', '1', '2020-01-01', 3), ('1010', '1', '2099-01-01', 9), "
            + "('1013', '1', '2020-01-01', 3), ('1013', '1', '2099-01-01', 9)");
        a.Sql("ems2cad.sqlserver", "INSERT INTO [natur-oper] VALUES ('5116', 0, 0)");
        DadosMargem.Linha(a, "GERENCIAL", "1010");
        DadosMargem.Linha(a, "ESTAB", "1011");
        DadosMargem.Linha(a, "BASE", "1012");
        DadosMargem.Linha(a, "N5116", "1013", natureza: "5116");
        DadosMargem.Linha(a, "SEMMOV", "1014");

        Assert.Equal("0001001|400; BASE|500; ESTAB|400; GERENCIAL|900; N5116|300; SEMMOV|0", Rodar(a, "CustoTotal"));
    }

    [Fact]
    public void Df_vem_da_excecao_da_familia_ate_a_despesa_fixa_do_canal()
    {
        using Ambiente a = new();
        DadosMargem.Preparar(a);
        DadosMargem.Item(a, "1030", familia: "16000");
        DadosMargem.Item(a, "1031");
        DadosMargem.Item(a, "1032");
        DadosMargem.Item(a, "1033");
        DadosMargem.Item(a, "1034", grupo: 10);
        DadosMargem.Item(a, "1035", grupo: 85);
        a.Sql("ems2espe.sqlserver", "INSERT INTO [ld-df-excecao] VALUES ('16000', '2020-01-01', '2099-12-31', 0.3);"
            + "INSERT INTO [ld-df-item] VALUES (1, 2, 3, '1030', '2020-01-01', 1, 1), (1, 2, 0, '1031', '2020-01-01', 0.1, 0.1), "
            + "(1, 0, 0, '1032', '2020-01-01', 0.15, 0), (1, 2, 3, '1034', '2020-01-01', 1, 1), (1, 2, 3, '1035', '2020-01-01', 1, 1);"
            + "INSERT INTO [ld-despesa-fixa] VALUES (1, 2, '2020-01-01', 0.05, 0.05)");
        DadosMargem.Linha(a, "EXCECAO", "1030");
        DadosMargem.Linha(a, "REGIAO", "1031");
        DadosMargem.Linha(a, "CANAL", "1032");
        DadosMargem.Linha(a, "FIXA", "1033");
        // Group 10 is outside the DF on sqlserver, and group 85 never has one there.
        DadosMargem.Linha(a, "GRUPO10", "1034");
        DadosMargem.Linha(a, "GRUPO85", "1035");

        Assert.Equal("0001001|50|40|10; CANAL|30|30|0; EXCECAO|60|60|0; FIXA|20|10|10; GRUPO10|0|0|0; GRUPO85|0|0|0; REGIAO|40|20|20",
            Rodar(a, "DF, DFMatriz, DFRegional"));
    }
}
