/*
 * Declares the per-table handlers that TabelaIntegrada.IncluiDados uses. Each handler passes the
 * hyphenated ERP field names that identify a record, and IncluiDados maps them to camelCase
 * columns for the WHERE of the delete. The target table comes from the queue row's tabela value,
 * not from the class, so two classes with the same key list, such as Embarque and LdEmbarque,
 * differ only in name. A key name must appear exactly, case included, in the row's dados, or the
 * row is rejected before any SQL runs.
 */
namespace Tabelas
{
    // The queue handlers of Integrar.IncluiDados, each with the key fields of its ERP table.
    // ParamEstoq has a single record and no key.
    public class Estabelecimento : TabelaIntegrada { public Estabelecimento() : base("cod-estabel") { } }
    public class Deposito : TabelaIntegrada { public Deposito() : base("cod-depos") { } }
    public class LdExtPedVenda : TabelaIntegrada { public LdExtPedVenda() : base("nr-pedido") { } }
    /// <summary>
    /// dtvalidadeini has no separator, so its column keeps that name; each validity start of an
    /// item in an establishment is its own row.
    /// </summary>
    public class CustoGerencial : TabelaIntegrada { public CustoGerencial() : base("it-codigo", "cod-estabel", "dtvalidadeini") { } }
    public class FamComerc : TabelaIntegrada { public FamComerc() : base("fm-cod-com") { } }
    public class Familia : TabelaIntegrada { public Familia() : base("fm-codigo") { } }
    public class GrupoEstoque : TabelaIntegrada { public GrupoEstoque() : base("ge-codigo") { } }
    public class Localizacao : TabelaIntegrada { public Localizacao() : base("cod-estabel", "cod-depos", "cod-localiz") { } }
    public class Natureza : TabelaIntegrada { public Natureza() : base("cod-natureza") { } }
    public class SaldoTerc : TabelaIntegrada { public SaldoTerc() : base("cod-emitente", "serie-docto", "nro-docto", "nat-operacao", "sequencia") { } }
    /// <summary>
    /// nr-seq-fat, for example, becomes the column nrSeqFat.
    /// </summary>
    public class ItNotaFiscal : TabelaIntegrada { public ItNotaFiscal() : base("cod-estabel", "serie", "nr-nota-fis", "nr-seq-fat", "it-codigo") { } }
    public class Conta : TabelaIntegrada { public Conta() : base("ct-codigo") { } }
    public class ContaContab : TabelaIntegrada { public ContaContab() : base("ep-codigo", "conta-contabil") { } }
    public class SubConta : TabelaIntegrada { public SubConta() : base("sc-codigo") { } }
    public class Embarque : TabelaIntegrada { public Embarque() : base("cdd-embarq") { } }
    public class ItemEstab : TabelaIntegrada { public ItemEstab() : base("it-codigo", "cod-estabel") { } }
    /// <summary>
    /// The params array is empty, not null, so the key loop is skipped and the DELETE runs with no
    /// WHERE before the insert.
    /// </summary>
    public class ParamEstoq : TabelaIntegrada { public ParamEstoq() : base() { } }
    public class Movimento : TabelaIntegrada { public Movimento() : base("nr-movto") { } }
    public class Requisicao : TabelaIntegrada { public Requisicao() : base("nr-requisicao") { } }
    public class MovtoEstoq : TabelaIntegrada { public MovtoEstoq() : base("nr-trans") { } }
    /// <summary>
    /// With exercicio and periodo in the key, a new period adds a row instead of replacing the
    /// account's previous one.
    /// </summary>
    public class OrcamConta : TabelaIntegrada { public OrcamConta() : base("conta-contabil", "exercicio", "periodo") { } }
    public class OrdemCompra : TabelaIntegrada { public OrdemCompra() : base("numero-ordem") { } }
    public class PedidoCompr : TabelaIntegrada { public PedidoCompr() : base("num-pedido") { } }
    public class OrdManut : TabelaIntegrada { public OrdManut() : base("nr-ord-produ") { } }
    public class PrItPer : TabelaIntegrada { public PrItPer() : base("it-codigo", "cod-estabel", "periodo") { } }
    public class ProcessoImp : TabelaIntegrada { public ProcessoImp() : base("nr-proc-imp") { } }
    /// <summary>
    /// parcela is in the key, so each instalment of a document is a separate row.
    /// </summary>
    public class MovAp : TabelaIntegrada { public MovAp() : base("ep-codigo", "cod-fornec", "cod-esp", "serie", "nr-docto", "parcela") { } }
    public class DocumEst : TabelaIntegrada { public DocumEst() : base("serie-docto", "nro-docto", "cod-emitente", "nat-operacao") { } }
    /// <summary>
    /// This is DocumEst's key plus sequencia, in another table, so replacing a document's header
    /// row deletes none of its item rows.
    /// </summary>
    public class ItemDocEst : TabelaIntegrada { public ItemDocEst() : base("serie-docto", "nro-docto", "cod-emitente", "nat-operacao", "sequencia") { } }
    public class GrCli : TabelaIntegrada { public GrCli() : base("cod-gr-cli") { } }
    public class LdEmbarque : TabelaIntegrada { public LdEmbarque() : base("cdd-embarq") { } }
    /// <summary>
    /// Key order only changes the order of terms in the WHERE; the same rows match either way.
    /// </summary>
    public class LdSeqEmb : TabelaIntegrada { public LdSeqEmb() : base("nr-pedcli", "cdd-embarq") { } }
    public class CalendarioComercial : TabelaIntegrada { public CalendarioComercial() : base("cod-estabel", "data") { } }
    public class PrazoCompra : TabelaIntegrada { public PrazoCompra() : base("numero-ordem", "parcela") { } }
    /// <summary>
    /// sequencia in the key lets each history entry of a shipment accumulate instead of overwriting
    /// the last one.
    /// </summary>
    public class HistoricoEmbarque : TabelaIntegrada { public HistoricoEmbarque() : base("cdd-embarq", "sequencia") { } }
    public class LdVeiculo : TabelaIntegrada { public LdVeiculo() : base("cod-veiculo") { } }
    public class LdPerfilVeiculo : TabelaIntegrada { public LdPerfilVeiculo() : base("cod-perfil") { } }
    /// <summary>
    /// Here tabela is a field inside dados, unrelated to the queue row's tabela column that names
    /// the target table.
    /// </summary>
    public class LdIntegrarB2bErro : TabelaIntegrada { public LdIntegrarB2bErro() : base("iseq", "tabela", "serie", "nr-nota") { } }
    public class TipoDocto : TabelaIntegrada { public TipoDocto() : base("cod-tipo-docto") { } }
    public class LdCategoriaLinha : TabelaIntegrada { public LdCategoriaLinha() : base("cod-gr-linha", "cod-cat-linha") { } }
    public class LdGrupoValor : TabelaIntegrada { public LdGrupoValor() : base("cod-grupo-valor") { } }
    public class LdLinha : TabelaIntegrada { public LdLinha() : base("cod-gr-linha", "cod-cat-linha", "cod-linha") { } }
    public class LdGerente : TabelaIntegrada { public LdGerente() : base("cod-gerente") { } }
    public class LdItemPrioritario : TabelaIntegrada { public LdItemPrioritario() : base("it-codigo") { } }
    public class LdSupervisor : TabelaIntegrada { public LdSupervisor() : base("cod-supervisor") { } }
    public class TabUnidade : TabelaIntegrada { public TabUnidade() : base("un") { } }
    public class ClassifFisc : TabelaIntegrada { public ClassifFisc() : base("class-fiscal") { } }
    public class LdDadosGerenteSetor : TabelaIntegrada { public LdDadosGerenteSetor() : base("cod-gerente", "cod-setor") { } }
    public class LdCarteiraVendedor : TabelaIntegrada { public LdCarteiraVendedor() : base("cod-rep", "cod-emitente") { } }
    public class EmbarqueImp : TabelaIntegrada { public EmbarqueImp() : base("cod-estabel", "embarque") { } }
    public class HistoricoProcImp : TabelaIntegrada { public HistoricoProcImp() : base("nr-proc-imp", "sequencia") { } }
    public class LdItemMateriaPrima : TabelaIntegrada { public LdItemMateriaPrima() : base("it-codigo", "it-codigo-mp") { } }
    public class Itinerario : TabelaIntegrada { public Itinerario() : base("cod-itiner") { } }
    /// <summary>
    /// Coluna splits on '_' as well as '-', so cod_usuario maps to codUsuario.
    /// </summary>
    public class UsuarMestre : TabelaIntegrada { public UsuarMestre() : base("cod_usuario") { } }
    public class ldDadosMargemContribuicao : TabelaIntegrada { public ldDadosMargemContribuicao() : base("periodo", "cod-estabel", "it-codigo") { } }
    /// <summary>
    /// With periodo, cod-rep and cod-emitente as the key, a new periodo adds rows, and a repeat of
    /// the same periodo replaces only its own rows.
    /// </summary>
    public class DadosPositivacao : TabelaIntegrada { public DadosPositivacao() : base("periodo", "cod-rep", "cod-emitente") { } }
}
