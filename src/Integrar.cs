/*
 * Moves data between the ERP databases reached through DbAcessoProgress connections (ems2espe,
 * ems2cad, ems2mov) and the SQL databases reached through one shared DbAcesso instance ("wms",
 * "tag" and the one named by Banco). The queue methods read pending rows of ld-integrar-tabelas or
 * ld-integrar-wms in ID order and integrate each one through a per-table handler or a staging
 * insert. They then delete the row on success or mark it Situacao 2 on failure. The push methods
 * write items, customers, suppliers and site product sheets into staging or site tables, and the
 * Sinc methods run the import procedures and clear the staging rows they processed.
 * GetDadosExtItNotaFisc computes a cost and margin breakdown for each invoice line into a temp
 * table, then copies it over a period of the permanent table. All methods share the Sql field, the
 * dbAcess instance and the Erro list, which holds the messages behind a false return, while the
 * *Atual fields name the record in progress.
 */
using System;
using System.Data;
using System.Collections;
using Util;
using dba;
using Tabelas;
using System.Collections.Generic;

namespace Integrator { 
/// <summary>
/// Every method relies on the shared state held here. Sql is overwritten by each step, dbAcess
/// serves the "wms", "tag" and Banco-named SQL databases, and Erros collects the messages of the
/// last failure. Methods that call each other, such as IntegProduto calling SincProduto, leave Sql
/// and Erros as the inner call left them. For that reason every step rebuilds Sql from the start
/// before it runs.
/// </summary>
public class Integrar {
    /// <summary>
    /// Scratch text for the next statement. Each query or command starts it with "=" before adding
    /// clauses with "+=", so text left over from an earlier step, or from a nested call, never ends
    /// up in a new statement.
    /// </summary>
    private string Sql = "";
    /// <summary>
    /// Conversion helpers used on nearly every column read. getString, getInt, getDec, getDataSql
    /// and convData turn DataRow values and dates into the types and text that the statements and
    /// calculations need.
    /// </summary>
    Funcoes Funcoes = new Funcoes();
    /// <summary>
    /// One DbAcesso instance serves every SQL target; the second argument of execSql and
    /// execQueryUpdate picks the database. Parameters are added with addParam right before the
    /// statement that uses them, and each statement adds its full set again, even when the previous
    /// statement used the same names.
    /// </summary>
    DbAcesso dbAcess = new DbAcesso();
    /// <summary>
    /// Collects error messages for the caller. Some paths replace the whole list with another
    /// object's list (Erro = dbAcess.Erros). After that both names refer to the same ArrayList
    /// object, so a later Clear on one also empties the other.
    /// </summary>
    private ArrayList Erros = new ArrayList();
    /// <summary>
    /// NotaAtual, ProdutoAtual, ClienteAtual and FornecedorAtual are set before each record is
    /// processed and are never reset. After a false return they therefore name the record that was
    /// in progress. NotaAtual reads as invoice - series - establishment.
    /// </summary>
    public string NotaAtual = "";
    public string ProdutoAtual = "";
    public string ClienteAtual = "";
    public string FornecedorAtual;

    string teste = "";

    /// <summary>
    /// Notice recipients. ti1 receives the backlog alert from AlertaAcumuloRegistros, and log3
    /// receives the duplicate-shipment notice from IntegPedido.
    /// </summary>
    private string ti1 = "suporte.ti1@empresa.example";
    private string ti3 = "ti@empresa.example";
    private string log1 = "logistica1@empresa.example";
    private string log2 = "logistica2@empresa.example";
    private string log3 = "logistica3@empresa.example";
    private string fat1 = "faturamento1@empresa.example";
    private string fat2 = "faturamento2@empresa.example";

    /// <summary>
    /// Exposes the same list as Erros. The setter swaps the list object itself, which is how the
    /// WMS and site methods take over another component's error list instead of copying its
    /// messages.
    /// </summary>
    public ArrayList Erro
    {
        get { return Erros; }
        set { Erros = value; }
    }

    #region Integração DATASUL
    /// <summary>
    /// Works through the pending rows of ld-integrar-tabelas (Situacao 1) in ID order by way of
    /// IncluiDados. DbConn only reads the queue, while DbConnUpdate deletes or marks its rows, so
    /// the loop writes through a second connection while the read result is still in use. Returns
    /// true when the queue is empty. Returns false only when reading the queue or writing back a
    /// row fails; a row that fails to integrate is recorded on the row itself and does not stop the
    /// loop.
    /// </summary>
    public bool IntegrarTabelas(DbAcessoProgress DbConn, DbAcessoProgress DbConnUpdate, string Banco)
    {
        Erro.Clear();

        DataSet dstTabelas = new DataSet();

        // Ordering by ID replays changes in the order they were queued, so a later change to the
        // same record is applied after an earlier one.
        Sql = "SELECT * FROM pub.[ld-integrar-tabelas] WHERE [Situacao] = 1 order by [ID]";
        dstTabelas = DbConn.ExecSql(Sql, "ems2espe", Banco);
        // Errors are read from DbConn.Erro after the call; only its first message is passed on,
        // prefixed with the method name.
        if (DbConn.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegrarTabelas: " + DbConn.Erro[0].ToString());
            return false;
        }

        // A DataSet without tables counts as a failed query even when DbConn reported no error.
        if (dstTabelas.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegrarTabelas: Erro execução SQL");
            return false;
        }
        else
        {
            // An empty queue counts as success and skips the loop entirely.
            if (dstTabelas.Tables[0].Rows.Count == 0)
            {
                return true;
            }
        }

        
        for (int p = 0; p < dstTabelas.Tables[0].Rows.Count; p++)
        {
            // Errors are cleared per row so that Erro[0] in the UPDATE below is the message of this
            // row, not of an earlier one.
            Erro.Clear();

            // On failure the row stays in the queue with Situacao 2, and the first message goes
            // into its Erro column with single quotes doubled so the literal stays intact. A
            // message containing it's is written as it''s. Marked rows no longer match Situacao =
            // 1, so later runs do not pick them up again.
            if (IncluiDados(dstTabelas.Tables[0].Rows[p], Banco) == false)
            {
                Sql = "UPDATE pub.[ld-integrar-tabelas] SET [Situacao]=2, [Erro]='" + Erro[0].ToString().Replace("'", "''") + "'  WHERE [ID] = " + dstTabelas.Tables[0].Rows[p]["ID"].ToString() + " ";
                DbConnUpdate.ExecSql(Sql, "ems2espe", Banco);
                if (DbConnUpdate.Erro.Count > 0)
                {
                    Erro.Add("Integração.Excluir Item Integrado: " + DbConnUpdate.Erro[0].ToString());
                    return false;
                }
            }
            else 
            {
                // Success removes the row outright, so the queue holds only pending rows and
                // failed rows marked 2. A failure of this DELETE ends the whole run with false and
                // leaves the rest of the queue for the next call.
                Sql = "DELETE FROM pub.[ld-integrar-tabelas] WHERE [ID] = " + dstTabelas.Tables[0].Rows[p]["ID"].ToString() + " ";
                DbConnUpdate.ExecSql(Sql, "ems2espe", Banco);
                if (DbConnUpdate.Erro.Count > 0)
                {
                    Erro.Add("Integração.Excluir Item Integrado: " + DbConnUpdate.Erro[0].ToString());
                    return false;
                }
            }
          
        }
        return true;
    }

    /// <summary>
    /// Dispatches one queue row to the handler class that matches its tabela column. Each handler
    /// receives the whole row and the database name, and on failure its first error message is
    /// copied into Erro. A tabela value with no case falls through to return true, so
    /// IntegrarTabelas deletes such rows as if they had been integrated.
    /// </summary>
    public bool IncluiDados(DataRow drDados, string Banco)
    {
        // Erros and Erro are the same list, so after a failure the caller finds exactly one
        // message, the handler's, at Erro[0].
        Erros.Clear();
        string tabela = "";

        tabela = drDados["tabela"].ToString();
        switch (tabela)
        {
            case "estabelec":
                Estabelecimento estabeleci = new Estabelecimento();
                if (estabeleci.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(estabeleci.Erro[0].ToString());
                    return false;
                }
                break;
            case "deposito":
                Deposito depos = new Deposito();
                if (depos.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(depos.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-ext-ped-venda":
                LdExtPedVenda pedVenda = new LdExtPedVenda();
                if (pedVenda.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(pedVenda.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-custogerencial":
                CustoGerencial custoGerencial = new CustoGerencial();
                if (custoGerencial.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(custoGerencial.Erro[0].ToString());
                    return false;
                }
                break;
            case "fam-comerc":
                FamComerc familia = new FamComerc();
                if (familia.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(familia.Erro[0].ToString());
                    return false;
                }
                break;
            case "familia":
                Familia fam = new Familia();
                if (fam.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(fam.Erro[0].ToString());
                    return false;
                }
                break;
            case "ge-estoque":
                GrupoEstoque geEstoque = new GrupoEstoque();
                if (geEstoque.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(geEstoque.Erro[0].ToString());
                    return false;
                }
                break;
            case "localizacao":
                Localizacao localizacao = new Localizacao();
                if (localizacao.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(localizacao.Erro[0].ToString());
                    return false;
                }
                break;
            case "natureza":
                Natureza natureza = new Natureza();
                if (natureza.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(natureza.Erro[0].ToString());
                    return false;
                }
                break;
            case "saldo-terc":
                SaldoTerc saldoTerc = new SaldoTerc();
                if (saldoTerc.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(saldoTerc.Erro[0].ToString());
                    return false;
                }
                break;
            case "it-nota-fisc":
                ItNotaFiscal itNotaFiscal = new ItNotaFiscal();
                if (itNotaFiscal.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(itNotaFiscal.Erro[0].ToString());
                    return false;
                }
                break;
            case "conta":
                Conta conta = new Conta();
                if (conta.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(conta.Erro[0].ToString());
                    return false;
                }
                break;
            case "conta-contab":
                ContaContab contaContab = new ContaContab();
                if (contaContab.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(contaContab.Erro[0].ToString());
                    return false;
                }
                break;
            case "sub-conta":
                SubConta subConta = new SubConta();
                if (subConta.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(subConta.Erro[0].ToString());
                    return false;
                }
                break;
            case "embarque":
                Embarque embarque = new Embarque();
                if (embarque.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(embarque.Erro[0].ToString());
                    return false;
                }
                break;
            case "item-estab":
                ItemEstab itemEstab = new ItemEstab();
                if (itemEstab.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(itemEstab.Erro[0].ToString());
                    return false;
                }
                break;
            case "param-estoq":
                ParamEstoq paramEstoq = new ParamEstoq();
                if (paramEstoq.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(paramEstoq.Erro[0].ToString());
                    return false;
                }
                break;
            case "movimento":
                Movimento movimento = new Movimento();
                if (movimento.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(movimento.Erro[0].ToString());
                    return false;
                }
                break;
            case "requisicao":
                Requisicao requisicao = new Requisicao();
                if (requisicao.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(requisicao.Erro[0].ToString());
                    return false;
                }
                break;
            case "movto-estoq":
                MovtoEstoq movtoEstoq = new MovtoEstoq();
                if (movtoEstoq.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(movtoEstoq.Erro[0].ToString());
                    return false;
                }
                break;
            case "orcam-conta":
                OrcamConta orcamConta = new OrcamConta();
                if (orcamConta.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(orcamConta.Erro[0].ToString());
                    return false;
                }
                break;
            case "ordem-compra":
                OrdemCompra ordemCompr = new OrdemCompra();
                if (ordemCompr.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ordemCompr.Erro[0].ToString());
                    return false;
                }
                break;
            case "pedido-compr":
                PedidoCompr pedidoCompr = new PedidoCompr();
                if (pedidoCompr.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(pedidoCompr.Erro[0].ToString());
                    return false;
                }
                break;
            case "ord-manut":
                OrdManut ordManut = new OrdManut();
                if (ordManut.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ordManut.Erro[0].ToString());
                    return false;
                }
                break;
            case "pr-it-per":
                PrItPer prItPer = new PrItPer();
                if (prItPer.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(prItPer.Erro[0].ToString());
                    return false;
                }
                break;
            case "processo-imp":
                ProcessoImp procImp = new ProcessoImp();
                if (procImp.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(procImp.Erro[0].ToString());
                    return false;
                }
                break;
            case "mov-ap":
                MovAp movAp = new MovAp();
                if (movAp.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(movAp.Erro[0].ToString());
                    return false;
                }
                break;
            case "docum-est":
                DocumEst docEst = new DocumEst();
                if (docEst.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(docEst.Erro[0].ToString());
                    return false;
                }
                break;
            case "item-doc-est":
                ItemDocEst itemDocEst = new ItemDocEst();
                if (itemDocEst.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(itemDocEst.Erro[0].ToString());
                    return false;
                }
                break;
            case "gr-cli":
                GrCli grCli = new GrCli();
                if (grCli.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(grCli.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-embarque":
                LdEmbarque ldEmbarque = new LdEmbarque();
                if (ldEmbarque.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldEmbarque.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-seq-emb":
                LdSeqEmb ldSeqEmb = new LdSeqEmb();
                if (ldSeqEmb.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldSeqEmb.Erro[0].ToString());
                    return false;
                }
                break;
            case "calen-coml":
                CalendarioComercial calendario = new CalendarioComercial();
                if (calendario.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(calendario.Erro[0].ToString());
                    return false;
                }
                break;
            case "prazo-compra": 
                PrazoCompra prazoCompra = new PrazoCompra();
                if (prazoCompra.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(prazoCompra.Erro[0].ToString());
                    return false;
                }
                break;
            case "historico-embarque":
                HistoricoEmbarque historicoEmbarque = new HistoricoEmbarque();
                if (historicoEmbarque.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(historicoEmbarque.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-veiculo":
                LdVeiculo ldVeiculo = new LdVeiculo();
                if (ldVeiculo.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldVeiculo.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-perfil-veiculo":
                LdPerfilVeiculo ldPerfilVeiculo = new LdPerfilVeiculo();
                if (ldPerfilVeiculo.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldPerfilVeiculo.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-integrar-b2b-erro":
                LdIntegrarB2bErro ldB2Berro = new LdIntegrarB2bErro();
                if (ldB2Berro.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldB2Berro.Erro[0].ToString());
                    return false;
                }
                break;
            case "tipo-docto":
                TipoDocto tipodocto = new TipoDocto();
                if (tipodocto.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(tipodocto.Erro[0].ToString());
                    return false;
                }
                break;
            // ld-categoria-linha, ld-grupo-valor, ld-linha and ld-item-prioritario pass the
            // literal "sqlserver" instead of Banco. Those four handlers therefore always target
            // that database, whatever database the caller named.
            case "ld-categoria-linha":
                LdCategoriaLinha ldcatlinha = new LdCategoriaLinha();
                if (ldcatlinha.IncluiDados(drDados, "sqlserver") == false)
                {
                    Erro.Add(ldcatlinha.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-grupo-valor":
                LdGrupoValor ldgrupo = new LdGrupoValor();
                if (ldgrupo.IncluiDados(drDados, "sqlserver") == false)
                {
                    Erro.Add(ldgrupo.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-linha":
                LdLinha ldlinha = new LdLinha();
                if (ldlinha.IncluiDados(drDados, "sqlserver") == false)
                {
                    Erro.Add(ldlinha.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-gerente":
                LdGerente ldgerente = new LdGerente();
                if (ldgerente.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldgerente.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-item-prioritario":
                LdItemPrioritario lditemPri = new LdItemPrioritario();
                if (lditemPri.IncluiDados(drDados, "sqlserver") == false)
                {
                    Erro.Add(lditemPri.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-supervisor":
                LdSupervisor ldSupervisor = new LdSupervisor();
                if (ldSupervisor.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldSupervisor.Erro[0].ToString());
                    return false;
                }
                break;
            case "tab-unidade":
                TabUnidade tabUnidade = new TabUnidade();
                if (tabUnidade.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(tabUnidade.Erro[0].ToString());
                    return false;
                }
                break;
            case "classif-fisc":
                ClassifFisc classifFisc = new ClassifFisc();
                if (classifFisc.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(classifFisc.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-dados-gerente-setor":
                LdDadosGerenteSetor ldGerenteSetor = new LdDadosGerenteSetor();
                if (ldGerenteSetor.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldGerenteSetor.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-carteira-vendedor":
                LdCarteiraVendedor ldCarteiraVend = new LdCarteiraVendedor();
                if (ldCarteiraVend.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(ldCarteiraVend.Erro[0].ToString());
                    return false;
                }
                break;
            case "embarque-imp":
                EmbarqueImp embarqueImp = new EmbarqueImp();
                if (embarqueImp.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(embarqueImp.Erro[0].ToString());
                    return false;
                }
                break;
            case "historico-proc-imp":
                HistoricoProcImp histoProc = new HistoricoProcImp();
                if (histoProc.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(histoProc.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-item-materia-prima":
                LdItemMateriaPrima itemMateria = new LdItemMateriaPrima();
                if (itemMateria.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(itemMateria.Erro[0].ToString());
                    return false;
                }
                break;
            case "itinerario":
                Itinerario itinerario = new Itinerario();
                if (itinerario.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(itinerario.Erro[0].ToString());
                    return false;
                }
                break;
            case "usuar_mestre":
                UsuarMestre usuarMestre = new UsuarMestre();
                if (usuarMestre.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(usuarMestre.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-dados-margem-contribuicao":
                ldDadosMargemContribuicao dadosmargemcontribuicao = new ldDadosMargemContribuicao();
                if (dadosmargemcontribuicao.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(dadosmargemcontribuicao.Erro[0].ToString());
                    return false;
                }
                break;
            case "ld-dados-positivacao":
                DadosPositivacao dadospositivacao = new DadosPositivacao();
                if (dadospositivacao.IncluiDados(drDados, Banco) == false)
                {
                    Erro.Add(dadospositivacao.Erro[0].ToString());
                    return false;
                }
                break;
        }

        return true;
    }
    #endregion

    #region Integração WMS 
    /// <summary>
    /// Runs the import procedure over the EDIClienteFinal staging rows and then empties the staging
    /// table. Rows the procedure left without DsMsgErro are removed in one DELETE; rows with an
    /// error message are read back and deleted one by one by CdCnpj. Returns false at the first
    /// failing statement, with the connection's error list as Erros.
    /// </summary>
    private bool SincClientes()
    {
        DataSet dstClientes = new DataSet();

        // The procedure and the cleanup go to the server in one batch. The DELETE has to follow
        // the EXEC so that only rows the procedure has already processed, and left without a
        // message, are removed.
        Sql = "DECLARE @InError INTEGER; EXEC WMS.dbo.spEDIClienteFinal @InError OUT, 1 ";
        Sql += " DELETE FROM WMS.dbo.EDIClienteFinal WHERE DsMsgErro IS NULL ";

        dbAcess.execQueryUpdate(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        Sql = "SELECT CdCNPJ, DsNome, DsMsgErro FROM WMS.dbo.EDIClienteFinal WHERE DsMsgErro IS NOT NULL";
        dstClientes = dbAcess.execSql(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        // A DataSet without tables means the read failed even though the connection reported
        // nothing. In that case the rejected staging rows stay where they are.
        if (dstClientes.Tables.Count == 0)
        {
            Erros.Add("Sincroniza.Cliente.WMS: Erro ao consultar tabela EDIClienteFinal");
            return false;
        }

        string msgErros = "";
        for (int p = 0; p < dstClientes.Tables[0].Rows.Count; p++)
        {
            msgErros += string.Format("Cliente não importado - Cliente: {0} - {1} - Erro: {2}",
                    dstClientes.Tables[0].Rows[p]["CdCnpj"].ToString(),
                    dstClientes.Tables[0].Rows[p]["DsNome"].ToString(),
                    dstClientes.Tables[0].Rows[p]["DsMsgErro"].ToString()
                    );
            
            // Deleting by CdCnpj removes every staging row with that document, so a customer
            // staged twice is cleared on the first pass and the second pass deletes nothing.
            Sql = "DELETE FROM WMS.dbo.EDIClienteFinal ";
            Sql += " WHERE CdCnpj='" + dstClientes.Tables[0].Rows[p]["CdCnpj"].ToString().Replace("'", "''") + "' ";
            dbAcess.execQueryUpdate(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                return false;
            }

        }

        return true;
    }

    /// <summary>
    /// Runs the same cycle as SincClientes for EDIProdutosWMS: call the product procedure, drop the
    /// rows without Erros, then read each rejected row and delete it by CdProduto. IntegProduto
    /// calls this after every single insert. When it succeeds, every staging row present at that
    /// moment has been removed before the next item is staged.
    /// </summary>
    private bool SincProduto()
    {
        DataSet dstProdutos = new DataSet();

        Sql = "EXEC WMS.dbo.SPEDIProdutosWMS 1,0,1 ";
        Sql += " DELETE FROM WMS.dbo.EDIProdutosWMS WHERE Erros IS NULL ";

        dbAcess.execQueryUpdate(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        Sql = "SELECT * FROM WMS.dbo.EDIProdutosWMS WHERE Erros IS NOT NULL";
        dstProdutos = dbAcess.execSql(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        // As in SincClientes, a result without tables is reported as a failed read and the
        // rejected rows are kept.
        if (dstProdutos.Tables.Count == 0)
        {
            Erros.Add("Sincroniza.Produto.WMS: Erro ao consultar tabela EDIProdutosWMS");
            return false;
        }

        string msgErros = "";
        for (int p = 0; p < dstProdutos.Tables[0].Rows.Count; p++)
        {
            msgErros += string.Format("Produto não importado - Produto: {0} - {1} - Erro: {2}",
                    dstProdutos.Tables[0].Rows[p]["CdProduto"].ToString(),
                    dstProdutos.Tables[0].Rows[p]["DsProduto"].ToString(),
                    dstProdutos.Tables[0].Rows[p]["Erros"].ToString()
                    );

            Sql = "DELETE FROM WMS.dbo.EDIProdutosWMS ";
            Sql += " WHERE CdProduto='" + dstProdutos.Tables[0].Rows[p]["CdProduto"].ToString().Replace("'", "''") + "' ";
            dbAcess.execQueryUpdate(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Supplier counterpart of SincClientes, working on EDIClientes. Rejected rows carry a numeric
    /// code in Erros that is turned into readable text. Each rejected row is deleted by NrRegistro,
    /// so only that one staging row goes, not other rows with the same document.
    /// </summary>
    public bool SincFornecedor()
    {
        DataSet dstFornecedor = new DataSet();

        Sql = "EXEC WMS.dbo.spEDIClientes 1 ";
        Sql += " DELETE FROM WMS.dbo.EDIClientes WHERE Erros IS NULL ";

        dbAcess.execQueryUpdate(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        Sql = "SELECT CdCgc, CdFantasia, Erros, NrRegistro FROM WMS.dbo.EDIClientes WHERE Erros IS NOT NULL";
        dstFornecedor = dbAcess.execSql(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        if (dstFornecedor.Tables.Count == 0)
        {
            Erros.Add("Sincroniza.Fornecedor.WMS: Erro ao consultar tabela EDICliente");
            return false;
        }

        string msgErros = "";
        string erroTXT = "";
        for (int p = 0; p < dstFornecedor.Tables[0].Rows.Count; p++)
        {
            // Codes 1 to 5 map to fixed texts; any other value, including free text, is used as it
            // stands. Example: Erros = "5" gives CIDADE NÃO CADASTRADA, while Erros = "9" is shown
            // as 9.
            switch (dstFornecedor.Tables[0].Rows[p]["erros"].ToString())
            {
                case "1":
                    erroTXT = "CPF NÃO INFORMADO OU INVÁLIDO";
                    break;
                case "2":
                    erroTXT = "CNPJ NÃO INFORMADO OU INVÁLIDO";
                    break;
                case "3":
                    erroTXT = "DOCUMENTO ESTRANGEIRO NÃO INFORMADO";
                    break;
                case "4":
                    erroTXT = "CLIENTE JÁ EXISTE NA BASE";
                    break;
                case "5":
                    erroTXT = "CIDADE NÃO CADASTRADA";
                    break;
                default: erroTXT = dstFornecedor.Tables[0].Rows[p]["erros"].ToString();
                    break;
            }

            msgErros += string.Format("Fornecedor não importado - Fornecedor: {0} - {1} - Erro: {2}",
                    dstFornecedor.Tables[0].Rows[p]["CdCgc"].ToString(),
                    dstFornecedor.Tables[0].Rows[p]["CdFantasia"].ToString(),
                    erroTXT
                    );

            // NrRegistro is concatenated without quotes, so it has to be numeric text for the
            // DELETE to parse.
            Sql = "DELETE FROM WMS.dbo.EDIClientes ";
            Sql += " WHERE NrRegistro=" + dstFornecedor.Tables[0].Rows[p]["NrRegistro"].ToString() + " ";
            dbAcess.execQueryUpdate(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the three master-data pushes in a fixed order: products, then customers, then
    /// suppliers. Their results are not inspected, and the method returns true either way. Each of
    /// the three starts by clearing Erro, so after this returns Erro reflects only the supplier
    /// push.
    /// </summary>
    public bool IntegraWMS(DbAcessoProgress DbConnEms2Espe, DbAcessoProgress DbConnEms2Cad, string Banco)
    {
        IntegProduto(DbConnEms2Espe, DbConnEms2Cad, Banco);
        IntegClientes(DbConnEms2Cad, Banco);
        IntegFornecedor(DbConnEms2Cad, Banco);

        return true;
    }

    /// <summary>
    /// Builds one EDIProdutosWMS row for each active item in groups 60 to 79 from four lookups:
    /// item for code, text and bar code; item-caixa and embalag for unit and weights; ld-ext-item
    /// for boxes per pallet; it-carac-tec for shelf life. Items without an ld-ext-item row are
    /// skipped and only listed in itemNaoEncontrado. SincProduto runs after each insert. Any
    /// failure ends the whole run with false.
    /// </summary>
    public bool IntegProduto(DbAcessoProgress DbConEms2Esp, DbAcessoProgress DbConEms2Cad, string Banco)
    {
        Erro.Clear();

        DataSet dstItem = new DataSet();
        DataSet dstItemCaixa = new DataSet();
        DataSet dstEmbalag = new DataSet();
        DataSet dstLdExtItem = new DataSet();
        DataSet dstItCarac = new DataSet();

        stProduto produto = new stProduto();
        string itemNaoEncontrado = "";

        // The LEFT OUTER JOIN keeps items that have no bc-ext-item row. IFNULL turns their missing
        // bar code into an empty string, which the loop later maps to null.
        Sql = "SELECT i.[it-codigo], i.[narrativa] as [desc-item], IFNULL(b.[it-codigo-ext-1], '') AS [cod-barras] ";        
        Sql += "  FROM PUB.[item] i LEFT OUTER JOIN PUB.[bc-ext-item] b ";
        Sql += "    ON i.[it-codigo] = b.[it-codigo] ";
        // The code bounds compare text, not numbers: "123" and "59999" pass, while "6001" and "0"
        // do not. Items with obsolete status 4 are left out here; DesativaProdutosObsoletos deals
        // with those items on the WMS side.
        Sql += "  WHERE i.[it-codigo] > '0' ";
        Sql += "    AND i.[it-codigo] < '6' ";
        Sql += "    AND i.[ge-codigo] >= 60 ";
        Sql += "    AND i.[ge-codigo] <= 79 ";
        Sql += "    AND i.[cod-obsoleto] <> 4 ";
        dstItem = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegProduto [item]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstItem.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegProduto [item]: Erro execução SQL");
            return false;
        }

        // Having no eligible items counts as success; nothing is staged and no import runs.
        if (dstItem.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        // stProduto is a single struct reused for all items. Every field the insert uses is
        // assigned on each pass before the insert, so values from the previous item never reach
        // the current row. Erro is cleared per item, so a failure reports only the current item's
        // problem.
        for (int i = 0; i < dstItem.Tables[0].Rows.Count; i++)
        {
            Erro.Clear();

            produto.Codigo = Funcoes.getString(dstItem.Tables[0].Rows[i]["it-codigo"]);
            produto.Descricao = Funcoes.getString(dstItem.Tables[0].Rows[i]["desc-item"]);
            produto.Barras = Funcoes.getString(dstItem.Tables[0].Rows[i]["cod-barras"]);
            ProdutoAtual = produto.Codigo;

            // An empty bar code is passed as a null parameter rather than an empty string.
            if (produto.Barras == "")
            {
                produto.Barras = null;
            }

            // Only one item-caixa row is used. TOP 1 has no ORDER BY, so when an item has several
            // packaging rows, the database decides which one is returned.
            Sql = "SELECT TOP 1 [sigla-emb], [qt-item] ";
            Sql += "  FROM PUB.[item-caixa] ";
            Sql += " WHERE [it-codigo] ='" + produto.Codigo.Replace("'", "''") + "' ";
            dstItemCaixa = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
            if (DbConEms2Cad.Erro.Count > 0)
            {
                Erro.Add("Integração.IntegProduto [item-caixa]: " + DbConEms2Cad.Erro[0].ToString());
                return false;
            }

            if (dstItemCaixa.Tables.Count == 0)
            {
                Erro.Add("Integrar.IntegProduto [item-caixa]: Erro execução SQL");
                return false;
            }

            // With no packaging row, the item is sent in KG, with no packaging text and both
            // weights set to 1.
            if (dstItemCaixa.Tables[0].Rows.Count == 0)
            {
                produto.UN = "KG";
                produto.Embalagem = null;
                produto.Liquido = 1;
                produto.Bruto = 1;
            }
            else
            {
                // qt-item becomes the net weight, and the gross weight adds the package weight
                // further down. Example: qt-item 10 and peso-embal 0.5 give Liquido 10 and Bruto
                // 10.5.
                produto.Liquido = Funcoes.getDec(dstItemCaixa.Tables[0].Rows[0]["qt-item"]);

                Sql = "SELECT TOP 1 [embalagem], [peso-embal], [descricao] ";
                Sql += "  FROM PUB.[embalag] ";
                Sql += " WHERE [sigla-emb] ='" + Funcoes.getString(dstItemCaixa.Tables[0].Rows[0]["sigla-emb"]).Replace("'", "''") + "' ";
                dstEmbalag = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                if (DbConEms2Cad.Erro.Count > 0)
                {
                    Erro.Add("Integração.IntegProduto [embalag]: " + DbConEms2Cad.Erro[0].ToString());
                    return false;
                }

                if (dstEmbalag.Tables.Count == 0)
                {
                    Erro.Add("Integrar.IntegProduto [embalag]: Erro execução SQL");
                    return false;
                }

                // A packaging code that embalag does not know keeps the net weight as the gross
                // weight and falls back to KG.
                if (dstEmbalag.Tables[0].Rows.Count == 0)
                {
                    produto.UN = "KG";
                    produto.Embalagem = null;
                    produto.Bruto = produto.Liquido;
                }
                else
                {
                    // Unit choice: sigla-emb "GR" always gives KG; otherwise the first two
                    // characters of embalag.embalagem are used, so an embalagem shorter than two
                    // characters throws here. A result of "CA" is then rewritten as "CX". Example:
                    // embalagem "CAIXA 10KG" yields "CA", which is sent as "CX".
                    if (Funcoes.getString(dstItemCaixa.Tables[0].Rows[0]["sigla-emb"]) == "GR")
                    {
                        produto.UN = "KG";
                    }
                    else
                    { 
                        produto.UN = Funcoes.getString(dstEmbalag.Tables[0].Rows[0]["embalagem"]).Substring(0,2);
                    }


                    if (produto.UN == "CA")
                    {
                        produto.UN = "CX";
                    }

                    produto.Embalagem = Funcoes.getString(dstEmbalag.Tables[0].Rows[0]["descricao"]);
                    produto.Bruto = produto.Liquido + Funcoes.getDec(dstEmbalag.Tables[0].Rows[0]["peso-embal"]);
                }
            }

            // ld-ext-item is read through the ems2espe connection. Its caixas-pallet value is sent
            // as QtUM2, next to the fixed 'PLT' second unit in the insert.
            Sql = "SELECT TOP 1 [caixas-pallet] ";
            Sql += "  FROM PUB.[ld-ext-item] ";
            Sql += " WHERE [it-codigo] ='" + produto.Codigo.Replace("'", "''") + "' ";
            dstLdExtItem = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
            if (DbConEms2Esp.Erro.Count > 0)
            {
                Erro.Add("Integração.IntegProduto [ld-ext-item]: " + DbConEms2Esp.Erro[0].ToString());
                return false;
            }

            if (dstLdExtItem.Tables.Count == 0)
            {
                Erro.Add("Integrar.IntegProduto [ld-ext-item]: Erro execução SQL");
                return false;
            }

            // Items missing here get no WMS row and no SincProduto call. Their codes pile up in
            // itemNaoEncontrado as " * code" entries.
            if (dstLdExtItem.Tables[0].Rows.Count == 0)
            {
                itemNaoEncontrado = itemNaoEncontrado + " * " + produto.Codigo;
            }
            else 
            {
                produto.Fator = Funcoes.getDec(dstLdExtItem.Tables[0].Rows[0]["caixas-pallet"]);

                // Shelf life comes from the validade characteristic on the MKT sheet; a missing
                // row gives 0.
                Sql = "SELECT [vl-result] FROM PUB.[it-carac-tec] ";
                Sql += " WHERE [it-codigo] = '" + produto.Codigo.Replace("'", "''") + "' ";
                Sql += "   AND [cd-folha] = 'MKT' AND [cd-comp] = 'validade' ";
                dstItCarac = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                if (DbConEms2Cad.Erro.Count > 0)
                {
                    Erro.Add("Integração.IntegProduto [it-carac-tec]: " + DbConEms2Cad.Erro[0].ToString());
                    return false;
                }

                if (dstItCarac.Tables.Count == 0)
                {
                    Erro.Add("Integrar.IntegProduto [it-carac-tec]: Erro execução SQL");
                    return false;
                }

                if (dstItCarac.Tables[0].Rows.Count == 0)
                {
                    produto.DiasValidade = 0;
                }
                else 
                {
                    produto.DiasValidade = Funcoes.getDec(dstItCarac.Tables[0].Rows[0]["vl-result"]);
                }

                // Values under 50 are multiplied by 30, and values of 50 and above are kept as
                // they are. Example: 12 becomes 360, 0 stays 0 and 365 stays 365.
                if (produto.DiasValidade < 50)
                {
                    produto.DiasValidade = produto.DiasValidade * 30;
                }

                // Besides the item data, the insert sends fixed values: CdCliente 1, 'PLT' as the
                // second unit and the ticket unit, 6 for nrPalletsAltura, 1 for inValidade, and
                // -18 and -25 for the two temperature columns. Changing any of them here changes
                // it for every product sent.
                Sql = "INSERT INTO WMS.dbo.EDIProdutosWMS " +
                "		(CdCliente, CdProduto, DsProduto, DsCompleta, CdUnidadeMedida, CdUnidadeMedida2, InUnidadeTickets, QtUM2, "+
                "		QtPesoLiquido, QtPesoBruto, NrCodigoBarras1, DsEmbalagemUM1, nrPalletsAltura, "+
                "		inValidade, nrDiasValidade, qtTemperaturaMinima, qtTemperaturaMaxima) "+
                "		VALUES "+
                "		(1, @CdProduto, @DsProduto, @DsCompleta, @CdUnidadeMedida, 'PLT', 'PLT', @QtUM2, @QtPesoLiquido, "+
                "       @QtPesoBruto, @NrCodigoBarras1, @DsEmbalagemUM1, 6, "+
                "       1, @DiasValidade, -18, -25) ";

                dbAcess.addParam("@CdProduto", produto.Codigo);
                // DsProduto is cut to its first 50 characters while DsCompleta carries the full
                // text. Example: a 60-character description is stored whole in DsCompleta and as
                // its first 50 characters in DsProduto.
                dbAcess.addParam("@DsProduto", produto.Descricao.Length > 50 ? produto.Descricao.Substring(0, 50) : produto.Descricao);
                dbAcess.addParam("@DsCompleta", produto.Descricao);
                dbAcess.addParam("@CdUnidadeMedida", produto.UN);
                dbAcess.addParam("@QtUM2", produto.Fator);
                dbAcess.addParam("@QtPesoLiquido", produto.Liquido);
                dbAcess.addParam("@QtPesoBruto", produto.Bruto);
                dbAcess.addParam("@NrCodigoBarras1", produto.Barras);
                // Equals signs in the package text become colons before the text is cut to 15
                // characters; a null package text stays null.
                if (produto.Embalagem != null)
                {
                    produto.Embalagem = produto.Embalagem.Replace("=", ":");
                }
                dbAcess.addParam("@DsEmbalagemUM1", produto.Embalagem == null ? null : produto.Embalagem.Length > 15 ? produto.Embalagem.Substring(0, 15) : produto.Embalagem);
                dbAcess.addParam("@DiasValidade", produto.DiasValidade);

                // On failure Erro becomes the same list object as dbAcess.Erros, and the run stops
                // before SincProduto.
                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }

                // The import runs once per item, right after that item's insert, so a rejected
                // product is removed from staging before the next item is written.
                if (!SincProduto())
                {
                    return false;
                }

            }
        }

        return true;
    }

    /// <summary>
    /// Pushes customers, meaning emitente rows whose identific is not 2, into EDIClienteFinal. It
    /// updates the row with the same CdCNPJ or inserts a new one, and runs SincClientes after each
    /// row so the procedure imports it. Returns false on the first failed query or write; the
    /// SincClientes result does not stop the loop.
    /// </summary>
    private bool IntegClientes(DbAcessoProgress DbConEms2Cad, string Banco)
    {
        Erro.Clear();

        DataSet dstEmitente = new DataSet();
        DataSet dstCliente = new DataSet();

        Sql = "SELECT [cod-emitente], [cgc], [ins-estadual], [nome-emit], ";
        Sql += "       [endereco], [bairro], [cidade], [estado], [telefone], ";
        Sql += "       [cep], [natureza] ";
        Sql += "  FROM PUB.[emitente] ";
        Sql += " WHERE [identific] <> 2 ";
        dstEmitente = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegClientes [emitente]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstEmitente.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegClientes [emitente]: Erro execução SQL");
            return false;
        }

        if (dstEmitente.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        stCliente cliente = new stCliente();

        for (int i = 0; i < dstEmitente.Tables[0].Rows.Count; i++)
        {
            Erro.Clear();

            ClienteAtual = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cod-emitente"]);
            // Nature 3 gets no fiscal or address data: its emitente code is used as the CNPJ key,
            // and UF, district, city, street and IE are set to null. The nulls are assigned
            // explicitly because the struct is reused and would otherwise keep the previous
            // customer's values.
            if (Funcoes.getString(dstEmitente.Tables[0].Rows[i]["natureza"]) != "3")
            {
                cliente.CNPJ = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cgc"]);
                cliente.UF = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["estado"]);
                cliente.Bairro = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["bairro"]);
                cliente.Cidade = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cidade"]);
                cliente.Endereco = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["endereco"]);
                cliente.IE = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["ins-estadual"]);
            }
            else
            {
                cliente.CNPJ = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cod-emitente"]);
                cliente.UF = null;
                cliente.Bairro = null;
                cliente.Cidade = null;
                cliente.Endereco = null;
                cliente.IE = null;

            }
            // CEP, phone and name are assigned for every nature, so they always come from the
            // current row.
            cliente.CEP = Funcoes.getInt(dstEmitente.Tables[0].Rows[i]["cep"]);
            cliente.Fone = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["telefone"]);
            cliente.Nome = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["nome-emit"]);

            Sql = "SELECT CdCNPJ FROM WMS.dbo.EDIClienteFinal ";
            Sql += " WHERE CdCNPJ='" + cliente.CNPJ.Replace("'", "''") + "' ";
            dstCliente = dbAcess.execSql(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erro = dbAcess.Erros;
                return false;
            }

            // No staging row with this CNPJ means an insert; otherwise the existing row is updated
            // in place.
            if (dstCliente.Tables[0].Rows.Count == 0)
            {
                Sql = "INSERT INTO WMS.dbo.EDIClienteFinal " +
                "        (CdCNPJ,CdIE,DsNome,DsEndereco,DsBairro,DsCidade,CdUF,CdCEP,DsTelefone) " +
                "        VALUES " +
                "        (@CdCNPJ,@CdIE,@DsNome,@DsEndereco,@DsBairro,@DsCidade,@CdUF,@CdCEP,@DsTelefone)";

                dbAcess.addParam("@CdCNPJ", cliente.CNPJ);
                dbAcess.addParam("@CdIE", cliente.IE);
                // Text fields are cut to these lengths: name 50, street 100, district 50, city 50,
                // phone 20; null stays null. Example: a 120-character street keeps its first 100
                // characters.
                dbAcess.addParam("@DsNome", cliente.Nome == null ? null : cliente.Nome.Length > 50 ? cliente.Nome.Substring(0, 50) : cliente.Nome);
                dbAcess.addParam("@DsEndereco", cliente.Endereco == null ? null : cliente.Endereco.Length > 100 ? cliente.Endereco.Substring(0, 100) : cliente.Endereco);
                dbAcess.addParam("@DsBairro", cliente.Bairro == null ? null : cliente.Bairro.Length > 50 ? cliente.Bairro.Substring(0, 50) : cliente.Bairro);
                dbAcess.addParam("@DsCidade", cliente.Cidade == null ? null : cliente.Cidade.Length > 50 ? cliente.Cidade.Substring(0, 50) : cliente.Cidade);
                dbAcess.addParam("@CdUF", cliente.UF);
                dbAcess.addParam("@CdCEP", cliente.CEP);
                dbAcess.addParam("@DsTelefone", cliente.Fone == null ? null : cliente.Fone.Length > 20 ? cliente.Fone.Substring(0, 20) : cliente.Fone);

                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            {
                // The UPDATE leaves CdCNPJ unchanged and uses it as the key; the same parameter
                // set as the insert is added.
                Sql = "UPDATE WMS.dbo.EDIClienteFinal SET " +
                "       CdIE=@CdIE,DsNome=@DsNome,DsEndereco=@DsEndereco,DsBairro=@DsBairro, " +
                "       DsCidade=@DsCidade,CdUF=@CdUF,CdCEP=@CdCEP,DsTelefone=@DsTelefone " +
                " WHERE CdCNPJ=@CdCNPJ ";

                dbAcess.addParam("@CdCNPJ", cliente.CNPJ);
                dbAcess.addParam("@CdIE", cliente.IE);
                dbAcess.addParam("@DsNome", cliente.Nome == null ? null : cliente.Nome.Length > 50 ? cliente.Nome.Substring(0, 50) : cliente.Nome);
                dbAcess.addParam("@DsEndereco", cliente.Endereco == null ? null : cliente.Endereco.Length > 100 ? cliente.Endereco.Substring(0, 100) : cliente.Endereco);
                dbAcess.addParam("@DsBairro", cliente.Bairro == null ? null : cliente.Bairro.Length > 50 ? cliente.Bairro.Substring(0, 50) : cliente.Bairro);
                dbAcess.addParam("@DsCidade", cliente.Cidade == null ? null : cliente.Cidade.Length > 50 ? cliente.Cidade.Substring(0, 50) : cliente.Cidade);
                dbAcess.addParam("@CdUF", cliente.UF);
                dbAcess.addParam("@CdCEP", cliente.CEP);
                dbAcess.addParam("@DsTelefone", cliente.Fone == null ? null : cliente.Fone.Length > 20 ? cliente.Fone.Substring(0, 20) : cliente.Fone);

                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }

            // Because SincClientes deletes every staging row it finds, each emitente is staged and
            // imported on its own pass. Its return value is not checked, so the loop goes on to
            // the next customer either way.
            SincClientes();
        }

        return true;
    }

    /// <summary>
    /// Supplier counterpart of IntegClientes, working on EDIClientes. It covers emitente rows whose
    /// identific is not 1 and excludes two fixed codes. The person type decides which document
    /// column is filled and which column keys the existence check and the UPDATE. SincFornecedor
    /// runs after each row, and its result is not checked.
    /// </summary>
    public bool IntegFornecedor(DbAcessoProgress DbConEms2Cad, string Banco)
    {
        Erro.Clear();

        DataSet dstEmitente = new DataSet();
        DataSet dstFornecedor = new DataSet();
        DataSet dstFornec = new DataSet();

        Sql = "SELECT [cod-emitente], [cgc], [ins-estadual], [nome-emit], ";
        Sql += "       [endereco], [bairro], [cidade], [estado], [telefone], ";
        // Subtracting 1 in the query shifts the nature codes: 1 arrives as Tipo 0 (CPF), 2 as Tipo
        // 1 (CGC with IE), and 3, 0 or any other value falls into the third branch, which keys on
        // the emitente code.
        Sql += "       [cep], [natureza] - 1 as 'natureza' ";
        Sql += "  FROM PUB.[emitente] ";
        Sql += " WHERE [identific] <> 1 ";
        Sql += "   AND [cod-emitente] NOT IN (5971,1910) ";
        dstEmitente = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegFornec [emitente]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstEmitente.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegFornec [emitente]: Erro execução SQL");
            return false;
        }

        if (dstEmitente.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        stFornec fornecedor = new stFornec();

        for (int i = 0; i < dstEmitente.Tables[0].Rows.Count; i++)
        {
            Erro.Clear();

            FornecedorAtual = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cod-emitente"]);

            fornecedor.Tipo = Funcoes.getInt(dstEmitente.Tables[0].Rows[i]["natureza"]);
            // Only the document field that matches the type is read. The other document fields are
            // set to null explicitly because the struct is reused across suppliers.
            if (fornecedor.Tipo == 1)
            {
                fornecedor.CGC = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cgc"]);
                fornecedor.IE = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["ins-estadual"]);
                fornecedor.CPF = null;
                fornecedor.DocEst = null;
            }
            else if (fornecedor.Tipo == 0)
            {
                fornecedor.CGC = null;
                fornecedor.IE = null;
                fornecedor.CPF = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cgc"]);
                fornecedor.DocEst = null;
            }
            else
            {
                fornecedor.CGC = null;
                fornecedor.IE = null;
                fornecedor.CPF = null;
                fornecedor.DocEst = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cod-emitente"]);
            }
            // Fantasia and Razao both come from nome-emit; they differ only in how they are cut
            // when written, 30 and 50 characters.
            fornecedor.Fantasia = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["nome-emit"]);
            fornecedor.Razao = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["nome-emit"]);
            fornecedor.CodAlter = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["cod-emitente"]);
            fornecedor.Endereco = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["endereco"]);
            fornecedor.Bairro = Funcoes.getString(dstEmitente.Tables[0].Rows[i]["bairro"]);
            // Every supplier gets this same CdIBGE value; no emitente column is read for it.
            fornecedor.IBGE = "4208203";
            
            // The existence check uses the same key column as the UPDATE chosen below. Changing one
            // without the other would insert duplicates.
            if (fornecedor.Tipo == 0)
            {
                Sql = "SELECT CdCPF FROM WMS.dbo.EDIClientes ";
                Sql += " WHERE CdCPF='" + fornecedor.CPF.Replace("'", "''") + "' ";
            }
            else if (fornecedor.Tipo == 1)
            {
                Sql = "SELECT CdCGC FROM WMS.dbo.EDIClientes ";
                Sql += " WHERE CdCGC='" + fornecedor.CGC.Replace("'", "''") + "' ";
            }
            else
            {
                Sql = "SELECT CdDocumentoEstrangeiro FROM WMS.dbo.EDIClientes ";
                Sql += " WHERE CdDocumentoEstrangeiro='" + fornecedor.DocEst.Replace("'", "''") + "' ";
            }
            dstFornec = dbAcess.execSql(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erro = dbAcess.Erros;
                return false;
            }

            // An empty result of the key lookup means an insert. Otherwise the row found by the
            // same key column is updated.
            if (dstFornec.Tables[0].Rows.Count == 0)
            {
                Sql = "INSERT INTO WMS.dbo.EDIClientes " +
                "        (InTipoPessoa,CdCGC,CdCPF,CdFantasia,DsRazao,CdIBGE,CdAlternativo,CdDocumentoEstrangeiro,CdIE,DsBairro,DsEndereco) " +
                "        VALUES " +
                "        (@InTipoPessoa,@CdCGC,@CdCPF,@CdFantasia,@DsRazao,@CdIBGE,@CdAlternativo,@CdDocumentoEstrangeiro,@CdIE,@DsBairro,@DsEndereco) ";

                dbAcess.addParam("@InTipoPessoa", fornecedor.Tipo);
                dbAcess.addParam("@CdCGC", fornecedor.CGC);
                dbAcess.addParam("@CdCPF", fornecedor.CPF);
                // Lengths applied: fantasy name 30, company name 50, district 20, street 80; nulls
                // pass through unchanged. CGC, CPF, IE and the foreign document are null except
                // for the ones the type selected.
                dbAcess.addParam("@CdFantasia", fornecedor.Fantasia == null ? null : fornecedor.Fantasia.Length > 30 ? fornecedor.Fantasia.Substring(0, 30) : fornecedor.Fantasia);
                dbAcess.addParam("@DsRazao", fornecedor.Razao == null ? null : fornecedor.Razao.Length > 50 ? fornecedor.Razao.Substring(0, 50) : fornecedor.Razao);
                dbAcess.addParam("@CdIBGE", fornecedor.IBGE == "0" ? "4208203" : fornecedor.IBGE);
                dbAcess.addParam("@CdAlternativo", fornecedor.CodAlter);
                dbAcess.addParam("@CdDocumentoEstrangeiro", fornecedor.DocEst);
                dbAcess.addParam("@CdIE", fornecedor.IE);
                dbAcess.addParam("@DsBairro", fornecedor.Bairro == null ? null : fornecedor.Bairro.Length > 20 ? fornecedor.Bairro.Substring(0, 20) : fornecedor.Bairro);
                dbAcess.addParam("@DsEndereco", fornecedor.Endereco == null ? null : fornecedor.Endereco.Length > 80 ? fornecedor.Endereco.Substring(0, 80) : fornecedor.Endereco);

                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            {
                // The UPDATE filters on the type's key column and never rewrites CGC, CPF or the
                // foreign document, so the document of a staged supplier is never changed by this
                // path.
                if (fornecedor.Tipo == 0)
                {
                    Sql = "UPDATE WMS.dbo.EDIClientes SET " +
                    "       InTipoPessoa=@InTipoPessoa,CdFantasia=@CdFantasia,DsRazao=@DsRazao,CdIBGE=@CdIBGE, " +
                    "       CdAlternativo=@CdAlternativo,CdIE=@CdIE,DsBairro=@DsBairro,DsEndereco=@DsEndereco" +
                    " WHERE CdCPF=@CdCPF ";
                }
                else if (fornecedor.Tipo == 1)
                {
                    Sql = "UPDATE WMS.dbo.EDIClientes SET " +
                    "       InTipoPessoa=@InTipoPessoa,CdFantasia=@CdFantasia,DsRazao=@DsRazao,CdIBGE=@CdIBGE, " +
                    "       CdAlternativo=@CdAlternativo,CdIE=@CdIE,DsBairro=@DsBairro,DsEndereco=@DsEndereco" +
                    " WHERE CdCGC=@CdCGC ";
                }
                else
                {
                    Sql = "UPDATE WMS.dbo.EDIClientes SET " +
                    "       InTipoPessoa=@InTipoPessoa,CdFantasia=@CdFantasia,DsRazao=@DsRazao,CdIBGE=@CdIBGE, " +
                    "       CdAlternativo=@CdAlternativo,CdIE=@CdIE,DsBairro=@DsBairro,DsEndereco=@DsEndereco" +
                    " WHERE CdDocumentoEstrangeiro=@CdDocumentoEstrangeiro ";
                }

                dbAcess.addParam("@InTipoPessoa", fornecedor.Tipo);
                dbAcess.addParam("@CdCGC", fornecedor.CGC);
                dbAcess.addParam("@CdCPF", fornecedor.CPF);
                dbAcess.addParam("@CdFantasia", fornecedor.Fantasia == null ? null : fornecedor.Fantasia.Length > 30 ? fornecedor.Fantasia.Substring(0, 30) : fornecedor.Fantasia);
                dbAcess.addParam("@DsRazao", fornecedor.Razao == null ? null : fornecedor.Razao.Length > 50 ? fornecedor.Razao.Substring(0, 50) : fornecedor.Razao);
                dbAcess.addParam("@CdIBGE", fornecedor.IBGE == "0" ? "4208203" : fornecedor.IBGE);
                dbAcess.addParam("@CdAlternativo", fornecedor.CodAlter);
                dbAcess.addParam("@CdDocumentoEstrangeiro", fornecedor.DocEst);
                dbAcess.addParam("@CdIE", fornecedor.IE);
                dbAcess.addParam("@DsBairro", fornecedor.Bairro == null ? null : fornecedor.Bairro.Length > 20 ? fornecedor.Bairro.Substring(0, 20) : fornecedor.Bairro);
                dbAcess.addParam("@DsEndereco", fornecedor.Endereco == null ? null : fornecedor.Endereco.Length > 80 ? fornecedor.Endereco.Substring(0, 80) : fornecedor.Endereco);

                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }

            // Runs the supplier import after each row. The previous call deleted every staging row
            // it read, so normally only the current row is waiting.
            SincFornecedor();
        }

        return true;
    }

    /// <summary>
    /// Deactivates in ProdutosWMS every item that the Banco database lists as obsolete (codObsoleto
    /// 4), within the same code and group ranges that IntegProduto uses. For each such item it
    /// counts active WMS rows and, when there is at least one, sets inAtivo to 0 for that product.
    /// An empty list returns true.
    /// </summary>
    public bool DesativaProdutosObsoletos(string Banco)
    {
        Erro.Clear();
        DataSet dstItemW = new DataSet();
        DataSet dstItem = new DataSet();

        // The ldp_item filters mirror the item filters in IntegProduto, including the text
        // comparison on itCodigo, so both methods cover the same code range.
        Sql = "SELECT itCodigo FROM ldp_item ";
        Sql += " WHERE itCodigo > '0' ";
        Sql += "   AND itCodigo < '6' ";
        Sql += "   AND geCodigo >= 60 ";
        Sql += "   AND geCodigo <= 79 ";
        Sql += "   AND codObsoleto = 4 ";
        // The obsolete list comes from the Banco database, not from the ERP connection that
        // IntegProduto reads.
        dstItemW = dbAcess.execSql(Sql, Banco);
        if (dbAcess.Erros.Count > 0)
        {
            Erro.Add("Integração.DesativaProdutosObsoletos [ldp_item]: " + dbAcess.Erros[0].ToString());
            return false;
        }

        if (dstItemW.Tables.Count == 0)
        {
            Erro.Add("Integrar.DesativaProdutosObsoletos: Erro execução SQL [ldp_item]");
            return false;
        }

        if (dstItemW.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        for(int i=0; i < dstItemW.Tables[0].Rows.Count; i++)
        {
            // Only active rows are counted, so an item already inactive on the WMS side causes no
            // UPDATE.
            Sql = "SELECT COUNT(*) AS existe FROM ProdutosWMS WHERE CdProduto = '" + dstItemW.Tables[0].Rows[i]["itCodigo"].ToString().Replace("'", "''") + "' and inAtivo = 1 ";
            dstItem = dbAcess.execSql(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erro.Add("Integração.DesativaProdutosObsoletos [produtosWMS]: " + dbAcess.Erros[0].ToString());
                return false;
            }

            if (dstItem.Tables.Count == 0)
            {
                Erro.Add("Integrar.DesativaProdutosObsoletos: Erro execução SQL [produtosWMS]");
                return false;
            }

            // COUNT(*) returns exactly one row, so Rows[0] is present whenever the statement ran.
            // The count only decides whether the UPDATE runs; the UPDATE itself is keyed on
            // CdProduto alone.
            if (Funcoes.getInt(dstItem.Tables[0].Rows[0][0]) > 0)
            {
                Sql = " UPDATE ProdutosWMS SET inAtivo=0 WHERE CdProduto = '" + dstItemW.Tables[0].Rows[i]["itCodigo"].ToString().Replace("'", "''") + "' ";
            
                dbAcess.execQueryUpdate(Sql,"wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro.Add("Integração.DesativaProdutosObsoletos [produtosWMS]: " + dbAcess.Erros[0].ToString());
                    return false;
                }
            }
        }

        return true;
    }
    #endregion

    #region Integração Embarque WMS
    /// <summary>
    /// Imports the staged orders with spEDIPedidoWMS, deletes the items and header of every order
    /// the procedure flagged with dsMsgErro, and finally empties both staging tables. After a
    /// successful run EDIPedidoWMS and EDIItemPedidoWMS are empty, whatever the procedure did with
    /// each order.
    /// </summary>
    public bool SincPedido()
    {
        DataSet dstEdiPedidoWms = new DataSet();

        Sql = "EXEC spEDIPedidoWMS 0, @InProgSaida = 1 ";

        dbAcess.execQueryUpdate(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        // Rejected orders are the rows the procedure left with a dsMsgErro.
        Sql = "SELECT cdPedido, dsPlanoCliente, dsMsgErro FROM EdiPedidoWms WHERE dsMsgErro IS NOT NULL";
        dstEdiPedidoWms = dbAcess.execSql(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        if (dstEdiPedidoWms.Tables.Count == 0)
        {
            Erros.Add("Sincroniza.Pedido.WMS: Erro ao consultar tabela EDIPedidoWMS");
            return false;
        }

        string msgErros = "";
        for (int p = 0; p < dstEdiPedidoWms.Tables[0].Rows.Count; p++)
        {
            msgErros += string.Format("Pedidos não importado/Embarque Nr Pedido: {0}/{1} - Erro: {2}",
                    dstEdiPedidoWms.Tables[0].Rows[p]["cdPedido"].ToString(),
                    dstEdiPedidoWms.Tables[0].Rows[p]["dsPlanoCliente"].ToString(),
                    dstEdiPedidoWms.Tables[0].Rows[p]["dsMsgErro"].ToString()
                    );

            // Within each rejected order the items are deleted before the header, the same order
            // the final sweep uses.
            Sql = "DELETE FROM WMS.dbo.EDIItemPedidoWMS ";
            Sql += " WHERE CdPedido='" + dstEdiPedidoWms.Tables[0].Rows[p]["CdPedido"].ToString().Replace("'", "''") + "' ";
            dbAcess.execQueryUpdate(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                return false;
            }

            Sql = "DELETE FROM WMS.dbo.EDIPedidoWMS ";
            Sql += " WHERE CdPedido='" + dstEdiPedidoWms.Tables[0].Rows[p]["CdPedido"].ToString().Replace("'", "''") + "' ";
            dbAcess.execQueryUpdate(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                return false;
            }
        }

        // This sweep has no WHERE clause. It removes imported rows and anything else left over, so
        // both tables start empty for the next IntegPedido and IntegItemPedido cycle.
        Sql = "DELETE FROM WMS.dbo.EDIItemPedidoWMS ";
        Sql += " DELETE FROM WMS.dbo.EDIPedidoWMS ";
        dbAcess.execQueryUpdate(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erros = dbAcess.Erros;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stages shipment headers before their items. The first connection reads ld-integrar-wms and
    /// the second writes back to it. Both results are ignored, and true is always returned.
    /// </summary>
    public bool IntegraEmbarqueWMS(DbAcessoProgress DbConnEms2Espe, DbAcessoProgress DbConnEms2EspeW, string Banco)
    {
        IntegPedido(DbConnEms2Espe, DbConnEms2EspeW, Banco);

        IntegItemPedido(DbConnEms2Espe, DbConnEms2EspeW, Banco);

        return true;
    }

    /// <summary>
    /// Turns each pending 'pedido' row of ld-integrar-wms into one EDIPedidoWMS insert by slicing
    /// the fixed-width dados text. A shipment is skipped and its row marked when its plan number
    /// already exists, when the insert fails, or when a lookup fails; otherwise the queue row is
    /// deleted. Only failures in writing back to the queue end the method with false.
    /// </summary>
    public bool IntegPedido(DbAcessoProgress DbConn, DbAcessoProgress DbConnUpdate, string Banco)
    {
        Erro.Clear();

        DataSet dstTabelas = new DataSet();
        DataSet dstVerifica = new DataSet();

        // Only Situacao 1 rows with Tabela 'pedido' are taken. The 'item-pedido' rows are left for
        // IntegItemPedido, which IntegraEmbarqueWMS runs afterwards.
        Sql = "SELECT * FROM pub.[ld-integrar-wms] WHERE [Situacao] = 1 AND [Tabela]='pedido' order by [ID]";
        dstTabelas = DbConn.ExecSql(Sql, "ems2espe", Banco);
        if (DbConn.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegPedido: " + DbConn.Erro[0].ToString());
            return false;
        }

        if (dstTabelas.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegPedido: Erro execução SQL");
            return false;
        }

        if (dstTabelas.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        // erro is reset for every row and gathers every reason to skip the insert. It also decides
        // whether the queue row is marked 2 or deleted.
        bool erro;
        DataRow dr;
        for (int i = 0; i < dstTabelas.Tables[0].Rows.Count; i++)
        {
            Erro.Clear();

            // dr is the current queue row; its dados text carries every order value at a fixed
            // position.
            erro = false;
            dr = dstTabelas.Tables[0].Rows[i];

            // Positions 0 to 11 hold the shipment number, used as order and EDI number; the plan
            // number at 81 is what the insert below stores. A shipment whose plan is already in the
            // programme or in staging is not staged again.
            Sql = "SELECT COUNT(*) FROM programacaoSaidas WHERE dsPlanoCliente=@DsPlanoCliente ";
            // dados must be at least 90 characters long, because Substring(81, 9) throws for
            // shorter text. The plan number goes through getInt, so text with leading zeros is
            // compared as its numeric value.
            dbAcess.addParam("@DsPlanoCliente", Funcoes.getInt(dr["dados"].ToString().Substring(81, 9)));
            dstVerifica = dbAcess.execSql(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                erro = true;
            }

            if (Funcoes.getInt(dstVerifica.Tables[0].Rows[0][0]) > 0)
            {
                erro = true;
            }

            Sql = "SELECT COUNT(*) FROM EdiPedidoWms WHERE dsPlanoCliente=@DsPlanoCliente ";
            dbAcess.addParam("@DsPlanoCliente", Funcoes.getInt(dr["dados"].ToString().Substring(81, 9)));
            dstVerifica = dbAcess.execSql(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                erro = true;
            }

            // Finding the plan in staging also sends a notice to the log3 recipient with the
            // shipment number from positions 0 to 11. A match in programacaoSaidas skips the row
            // without any notice.
            if (Funcoes.getInt(dstVerifica.Tables[0].Rows[0][0]) > 0)
            {
                erro = true;
                Email.Enviar("nao_responder@empresa.example", log3, "Embarque já enviado para Datasul", "Nr Embarque: " + Funcoes.getStringWMS(dr["dados"].ToString().Substring(0, 12)));
            }

            if (erro == false)
            {
                // CdCnpjCliente, CdCnpjFilial and CdCnpjTransportadora get fixed literals, and the
                // nature '5101', InFracionado 0 and InFiscal 0 are fixed as well. Only the fields
                // sliced from dados vary from order to order.
                Sql = "INSERT INTO EDIPedidoWMS " +
                "		(CdPedido, NrPedido, CdCnpjCliente, CdCnpjClienteFinal, CdCnpjFilial, CdCnpjTransportadora, "+
                "		DtEmissao, InFracionado, NrRecebidoEdi, CdNaturezaFiscal, QtPedido, VlPedido, QtPesoBruto, QtPesoLiquido, DsPlanoCliente, InFiscal) " +
                "		VALUES " +
                "		(@CdPedido, @NrPedido, '80727720000192', @CdCnpjClienteFinal, '80727720000192', '11386045000162', " +
                "		@DtEmissao, 0, @NrRecebidoEdi, '5101', @QtPedido, @VlPedido, @QtPesoBruto, @QtPesoLiquido, @DsPlanoCliente, 0) ";

                // Layout of dados after the shipment number: positions 12-30 hold the final
                // customer document (19 characters), 31-40 the emission date, 41-50 the quantity,
                // 51-60 the value, 61-70 the gross weight and 71-80 the net weight.
                dbAcess.addParam("@CdPedido", Funcoes.getStringWMS(dr["dados"].ToString().Substring(0, 12)));
                dbAcess.addParam("@NrPedido", Funcoes.getStringWMS(dr["dados"].ToString().Substring(0, 12)));
                dbAcess.addParam("@CdCnpjClienteFinal", Funcoes.getStringWMS(dr["dados"].ToString().Substring(12, 19)));
                // The emission date is the 10 characters at position 31, converted by getDataSql.
                // Quantity, value and both weights are 10-character fields read with getDec.
                dbAcess.addParam("@DtEmissao", Funcoes.getDataSql(dr["dados"].ToString().Substring(31, 10)));
                dbAcess.addParam("@NrRecebidoEdi", Funcoes.getStringWMS(dr["dados"].ToString().Substring(0, 12)));
                dbAcess.addParam("@QtPedido", Funcoes.getDec(dr["dados"].ToString().Substring(41, 10)));
                dbAcess.addParam("@VlPedido", Funcoes.getDec(dr["dados"].ToString().Substring(51, 10)));
                dbAcess.addParam("@QtPesoBruto", Funcoes.getDec(dr["dados"].ToString().Substring(61, 10)));
                dbAcess.addParam("@QtPesoLiquido", Funcoes.getDec(dr["dados"].ToString().Substring(71, 10)));
                dbAcess.addParam("@DsPlanoCliente", Funcoes.getInt(dr["dados"].ToString().Substring(81, 9)));


                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erros = dbAcess.Erros;
                    erro = true;
                }
            }

            // Every skipped or failed row gets the same fixed text 'DEBUGAR' in Erro, not the
            // message itself, so the row does not store the detailed reason.
            if (erro == true)
            {
                Sql = "UPDATE pub.[ld-integrar-wms] SET [Situacao]=2, [Erro]='DEBUGAR'  WHERE [ID] = " + dr["ID"].ToString() + " ";
                DbConnUpdate.Update(Sql, "ems2espe", Banco);
                if (DbConnUpdate.Erro.Count > 0)
                {
                    Erro.Add("Integração.Excluir Item Integrado: " + DbConnUpdate.Erro[0].ToString());
                    return false;
                }
            }
            else
            {
                // Only a staged shipment is removed from the queue, so every row that was not
                // staged remains there with Situacao 2.
                Sql = "DELETE FROM pub.[ld-integrar-wms] WHERE [ID] = " + dr["ID"].ToString() + " ";
                DbConnUpdate.Update(Sql, "ems2espe", Banco);
                if (DbConnUpdate.Erro.Count > 0)
                {
                    Erro.Add("Integração.Excluir Item Integrado: " + DbConnUpdate.Erro[0].ToString());
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Item counterpart of IntegPedido for 'item-pedido' rows: each dados string is sliced into one
    /// EDIItemPedidoWMS insert. No duplicate check is made. A failed insert marks the row 2 with
    /// the text 'Ver tabela WMS'; success deletes it.
    /// </summary>
    public bool IntegItemPedido(DbAcessoProgress DbConn, DbAcessoProgress DbConnUpdate, string Banco)
    {
        Erro.Clear();

        DataSet dstTabelas = new DataSet();

        // Only 'item-pedido' rows with Situacao 1 are read, in ID order.
        Sql = "SELECT * FROM pub.[ld-integrar-wms] WHERE [Situacao] = 1 AND [Tabela]='item-pedido' order by [ID]";
        dstTabelas = DbConn.ExecSql(Sql, "ems2espe", Banco);
        if (DbConn.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegPedido: " + DbConn.Erro[0].ToString());
            return false;
        }

        if (dstTabelas.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegPedido: Erro execução SQL");
            return false;
        }

        if (dstTabelas.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        bool erro;
        DataRow dr;
        for (int i = 0; i < dstTabelas.Tables[0].Rows.Count; i++)
        {
            Erro.Clear();

            erro = false;
            dr = dstTabelas.Tables[0].Rows[i];

            Sql = "INSERT INTO EDIItemPedidoWMS " +
            "		(CdPedido, CdItemPedido, CdProduto, QtItemPedido, CdUM, VlUnitarioItem) " +
            "		VALUES " +
            "		(@CdPedido, @CdItemPedido, @CdProduto, @QtItemPedido, @CdUm, @VlUnitarioItem) ";

            // Layout: positions 0-11 hold the order number, the same slice IntegPedido uses for
            // CdPedido; 12-20 the item sequence; 21-36 the product code; 37-46 the quantity; 47-56
            // the unit value; 57-58 the unit of measure. dados shorter than 59 characters throws
            // in Substring.
            dbAcess.addParam("@CdPedido", Funcoes.getStringWMS(dr["dados"].ToString().Substring(0, 12)));
            dbAcess.addParam("@CdItemPedido", Funcoes.getStringWMS(dr["dados"].ToString().Substring(12, 9)));
            dbAcess.addParam("@CdProduto", Funcoes.getStringWMS(dr["dados"].ToString().Substring(21, 16)));
            dbAcess.addParam("@QtItemPedido", Funcoes.getDec(dr["dados"].ToString().Substring(37, 10)));
            dbAcess.addParam("@VlUnitarioItem", Funcoes.getDec(dr["dados"].ToString().Substring(47, 10)));
            dbAcess.addParam("@CdUm", Funcoes.getStringWMS(dr["dados"].ToString().Substring(57, 2)));

            dbAcess.execQueryUpdate(Sql, "wms");
            if (dbAcess.Erros.Count > 0)
            {
                Erros = dbAcess.Erros;
                erro = true;
            }

            if (erro == true)
            {
                Sql = "UPDATE pub.[ld-integrar-wms] SET [Situacao]=2, [Erro]='Ver tabela WMS'  WHERE [ID] = " + dr["ID"].ToString() + " ";
                DbConnUpdate.Update(Sql, "ems2espe", Banco);
                if (DbConnUpdate.Erro.Count > 0)
                {
                    Erro.Add("Integração.Excluir Item Integrado: " + DbConnUpdate.Erro[0].ToString());
                    return false;
                }
            }
            else
            {
                Sql = "DELETE FROM pub.[ld-integrar-wms] WHERE [ID] = " + dr["ID"].ToString() + " ";
                DbConnUpdate.Update(Sql, "ems2espe", Banco);
                if (DbConnUpdate.Erro.Count > 0)
                {
                    Erro.Add("Integração.Excluir Item Integrado: " + DbConnUpdate.Erro[0].ToString());
                    return false;
                }
            }

        }

        return true;
    }

    public bool RetornaWMSparaDatasul(DbAcessoProgress DbConnEms2EspeW, string Banco)
    {
        DataSet dstItens = new DataSet();

        // Quantities and weights are summed per service order, order, shipment and product, so
        // several return lines of one product in one shipment become a single row.
        Sql = "SELECT CdOrdemServicoWMS, NrPedido, NrEmbarque, CdProduto, SUM(QtProduto) as QtProduto, ";
        Sql += "  SUM(QtPesoBruto) as QtPesoBruto, SUM(QtPesoLiquido) as QtPesoLiquido ";
        Sql += "  FROM ediHeaderRetornoDaldeno ";
        Sql += " WHERE CdOrdemServicoWMS in ";
        // The subquery selects whole service orders. Once any line of an order is unflagged, all
        // of its lines, including those already flagged, are summed again and written together.
        Sql += "         (SELECT DISTINCT CdOrdemServicoWMS FROM ediHeaderRetornoDaldeno WHERE ImportadoParaDatasul = 0)";
        Sql += " GROUP BY CdOrdemServicoWMS, NrPedido, NrEmbarque, CdProduto ";

        dstItens = dbAcess.execSql(Sql, "wms");
        if (dbAcess.Erros.Count > 0)
        {
            Erro = dbAcess.Erros;
            return false;
        }

        if (dstItens.Tables.Count == 0)
        {
            Erro.Add("Integrar.RetornoWMSparaDatasul [EdiHeaderRetornoDaldeno]: Erro execução SQL");
            return false;
        }

        // itemWMS is one struct reused for every group; all seven of its fields are assigned at
        // the top of each pass.
        stRetornoEmbarque itemWMS = new stRetornoEmbarque();
        bool erro;
        // Holds the "os/shipment" keys already cleared in this run, for example "1520/88". The
        // list lives only for this call, so every run clears each pair again before its first
        // insert.
        ArrayList embarques = new ArrayList();

        // An empty result means the loop does not run and the method returns true.
        for (int i = 0; i < dstItens.Tables[0].Rows.Count; i++)
        {
            erro = false;
            itemWMS.NrOsWms = Funcoes.getInt(dstItens.Tables[0].Rows[i]["CdOrdemServicoWMS"]);
            itemWMS.NrPedido = Funcoes.getInt(dstItens.Tables[0].Rows[i]["NrPedido"]);
            itemWMS.NrEmbarque = Funcoes.getInt(dstItens.Tables[0].Rows[i]["NrEmbarque"]);
            itemWMS.ItCodigo = Funcoes.getString(dstItens.Tables[0].Rows[i]["CdProduto"]);
            itemWMS.PesoBruto = Funcoes.getDec(dstItens.Tables[0].Rows[i]["QtPesoBruto"]);
            itemWMS.PesoLiq = Funcoes.getDec(dstItens.Tables[0].Rows[i]["QtPesoLiquido"]);
            itemWMS.Qtde = Funcoes.getDec(dstItens.Tables[0].Rows[i]["QtProduto"]);

            // The previous return for a service order and shipment is deleted once, before its
            // first insert in this run. A rerun replaces the rows instead of duplicating them.
            if (!(embarques.Contains(itemWMS.NrOsWms.ToString() + "/" + itemWMS.NrEmbarque.ToString())))
            { 
                Sql = "DELETE FROM pub.[ld-retorno-embarque-wms] ";
                Sql += "  WHERE [nr-os-wms] = " + itemWMS.NrOsWms.ToString() + " ";
                Sql += "    AND [cdd-embarq] = " + itemWMS.NrEmbarque.ToString() + " ";
                DbConnEms2EspeW.Update(Sql, "ems2espe", Banco);
                if(DbConnEms2EspeW.Erro.Count > 0 )
                {
                    erro = true;
                }

                embarques.Add(itemWMS.NrOsWms.ToString() + "/" + itemWMS.NrEmbarque.ToString());
            }

            // Values are concatenated into the statement. Decimals go through ToString with commas
            // turned into dots, so 12,5 under a comma-decimal culture becomes 12.5. The item code
            // has its single quotes doubled, and dt-retorno is the current time passed through
            // getDataSql.
            Sql = "INSERT INTO pub.[ld-retorno-embarque-wms] " +
            "   ([nr-os-wms], [nr-pedido], [cdd-embarq], [it-codigo], [qtde], [peso-bruto], [peso-liq], [dt-retorno]) " +
            "  VALUES " +
            "   (" + itemWMS.NrOsWms.ToString() + ", " +
            "    " + itemWMS.NrPedido.ToString() + ", " +
            "    " + itemWMS.NrEmbarque.ToString() + ", " +
            "   '" + itemWMS.ItCodigo.Replace("'", "''") + "', " +
            "    " + itemWMS.Qtde.ToString().Replace(",", ".") + ", " +
            "    " + itemWMS.PesoBruto.ToString().Replace(",", ".") + ", " +
            "    " + itemWMS.PesoLiq.ToString().Replace(",", ".") + ", " +
            "   '" + Funcoes.getDataSql(DateTime.Now) + "')";

            // A failed DELETE or INSERT does not stop the loop; it only makes the flag below 2 for
            // this order and product.
            DbConnEms2EspeW.Update(Sql, "ems2espe", Banco);
            if (DbConnEms2EspeW.Erro.Count > 0)
            {
                erro = true;
            }

            // Lines are marked 2 on failure and 1 on success, per service order and product, so
            // the subquery of the first SELECT does not pick them up again.
            if (erro)
            {
                // The flag UPDATE filters only on CdOrdemServicoWMS and CdProduto, so it covers
                // every line of that product in the service order, across all orders and shipments
                // grouped under it.
                Sql = "UPDATE EdiHeaderRetornoDaldeno SET ImportadoParaDatasul = 2 " +
                    " WHERE CdOrdemServicoWMS = " + Funcoes.getInt(dstItens.Tables[0].Rows[i]["CdOrdemServicoWMS"]).ToString() +
                    "   AND CdProduto='" + Funcoes.getString(dstItens.Tables[0].Rows[i]["CdProduto"]).Replace("'", "''") + "' ";
                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            {
                Sql = "UPDATE EdiHeaderRetornoDaldeno SET ImportadoParaDatasul = 1 " +
                    " WHERE CdOrdemServicoWMS = " + Funcoes.getInt(dstItens.Tables[0].Rows[i]["CdOrdemServicoWMS"]).ToString() +
                    "   AND CdProduto='" + Funcoes.getString(dstItens.Tables[0].Rows[i]["CdProduto"]).Replace("'", "''") + "' ";
                dbAcess.execQueryUpdate(Sql, "wms");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
        }
        return true;
    }
    #endregion

    #region Integração MEGA Datasul
    /// <summary>
    /// Computes, for every invoice line from DataIni until now, a breakdown of revenue deductions
    /// and costs: product cost, freight, logistics, commission, taxes, DF shares and discounts.
    /// Each line is stored in ldp_ld_ext_it_nota_fisc_temp; afterwards the matching period of
    /// ldp_ld_ext_it_nota_fisc is replaced with the temp rows and the temp table is emptied.
    /// Invoices, stock movements and item-estab come from ems2mov, items, customers and
    /// representatives from ems2cad, and extensions from ems2espe. A failed lookup returns false
    /// and leaves the permanent table untouched.
    /// </summary>
    public bool GetDadosExtItNotaFisc(DbAcessoProgress DbConEms2Mov, DbAcessoProgress DbConEms2Esp, DbAcessoProgress DbConEms2Cad, DateTime DataIni, string Banco)
    {
        Erro.Clear();

        DataSet dstItNotaFisc = new DataSet();
        // atual fixes the end of the period once, so every line is read against the same moment.
        DateTime atual = DateTime.Now;
        // One temp-row object serves every line. Its key fields are set, then Localizar runs, then
        // every value field is reset before the calculation, so nothing from the previous line
        // survives.
        Tabelas.LdExtItNotaFiscTemp TMPitNF = new LdExtItNotaFiscTemp();
        bool modificaTMP;
        
        DataSet dstLdExtPedVenda = new DataSet();
        DataSet dstLdPercDescCli = new DataSet();
        DataSet dstItem = new DataSet();
        DataSet dstRepres = new DataSet();
        DataSet dstComissao = new DataSet();
        DataSet dstMovtoEstoq = new DataSet();
        DataSet dstCustoGerencial = new DataSet();
        DataSet dstItemEstab = new DataSet();
        DataSet dstLdExtNotaFiscal = new DataSet();
        DataSet dstPedItem = new DataSet();
        DataSet dstLdSeqEmb = new DataSet();
        DataSet dstLdRepresExt = new DataSet();
        DataSet dstLdExtItemUniEstab = new DataSet();
        DataSet dstNaturOper = new DataSet();
        DataSet dstItCarac = new DataSet();
        DataSet dstLdExtEmpresa = new DataSet();
        DataSet dstLdDespesaArmazenag = new DataSet();
        DataSet dstExtEmitente = new DataSet();
        DataSet dstRegiao = new DataSet();
        DataSet dstLdDfItem = new DataSet();
        DataSet dstLdDespesaFixa = new DataSet();
        DataSet dstLdDfExcecao = new DataSet();
        DataSet dstLdExtItem = new DataSet();
        DataSet dstLdComissaoRepLinha = new DataSet();
        DataSet dstLdPercComissao = new DataSet();

        // Presumed ICMS rate as a fraction (percentage / 100), set for each line before the ICMS
        // choice.
        decimal PercICMSPres = 0;

        Sql = "SELECT i.[cod-estabel], i.[nr-nota-fis], i.[serie], i.[nr-seq-fat], i.[it-codigo], i.[dt-emis-nota], ";
        Sql += "       i.[nat-operacao], i.[nr-pedcli], i.[vl-merc-liq], ";
        Sql += "       CONVERT(SQL_DOUBLE, PRO_ELEMENT(i.[qt-faturada], 1, 1)) as 'qt-faturada', ";
        Sql += "       i.[nome-ab-cli], i.[nr-seq-ped], i.[cd-trib-icm], i.[vl-icms-it], n.[cod-emitente], ";
        Sql += "       n.[cod-rep], n.[cod-canal-venda], n.[vl-comis-nota], n.[vl-tot-nota], ";
        Sql += "       n.[estado], n.[nr-praz-med], n.[no-ab-reppri], n.[nome-ab-reg], n.[cdd-embarq] ";
        Sql += "   FROM pub.[nota-fiscal] n ";
        Sql += "  INNER JOIN pub.[it-nota-fisc] i ";
        Sql += "    ON n.[cod-estabel] = i.[cod-estabel] AND i.[nr-nota-fis] = n.[nr-nota-fis] ";
        Sql += "    AND n.[serie] = i.[serie] ";
        // The period filter applies to the invoice header: from DataIni through the current time,
        // both formatted by getDataSql.
        Sql += "   WHERE n.[dt-emis-nota] >= '" + Funcoes.getDataSql(DataIni.ToString()) + "' ";
        Sql += "   AND n.[dt-emis-nota] <= '" + Funcoes.getDataSql(atual.ToString()) + "' ";
        // Lines are kept when the invoice has a customer order number, or when its series is 91 or
        // 92 even without one.
        Sql += "   AND (n.[nr-pedcli] <> '' OR (n.[serie] = '91' OR n.[serie] = '92') ) ";
        // nat-operacao is compared as text: '5101' and '6102' qualify, '1102' does not.
        Sql += "   AND i.[nat-operacao] >= '5' with (nolock) ";
        dstItNotaFisc = DbConEms2Mov.ExecSql(Sql, "ems2mov", Banco);
        if (DbConEms2Mov.Erro.Count > 0)
        {
            Erro.Add("Integração.GetDadosExtItNotaFisc [it-nota-fisc]: " + DbConEms2Mov.Erro[0].ToString());
            return false;
        }

        if (dstItNotaFisc.Tables.Count == 0)
        {
            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [it-nota-fisc]");
            return false;
        }

        // When the period has no lines, the method returns true before the temp table is touched,
        // so the permanent table is not rewritten either.
        if (dstItNotaFisc.Tables[0].Rows.Count == 0)
        {
            return true;
        }


        // Emptying the temp table first means Localizar below can only find rows written earlier
        // in this same run, for example when the query returns the same establishment, invoice,
        // series and sequence twice.
        Sql = " DELETE FROM ldp_ld_ext_it_nota_fisc_temp ";
        dbAcess.execQueryUpdate(Sql, Banco);
        if (dbAcess.Erros.Count > 0)
        {
            Erros.Add("ldp_ld_ext_it_nota_fisc_temp.Limpar: " + dbAcess.Erros[0].ToString());
            return false;
        }

        for (int i = 0; i < dstItNotaFisc.Tables[0].Rows.Count; i++)
        {
            // Lines with a blank item code are skipped. Convert.ToInt32 throws on any code that is
            // not a whole number, and that ends the whole run with an exception rather than a
            // false return.
            if (!string.IsNullOrEmpty(Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Trim()))
            {
                int numero = Convert.ToInt32(Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Trim());
                // Only item codes from 1 to 599999, plus the two listed codes, get a row; every
                // other line is left out of the temp table.
                if ((numero > 0 && numero < 600000) || numero == 603789 || numero == 604427)
                {
                    // NotaAtual is built from the key before any lookup, so a false return names
                    // the invoice that was being processed.
                    TMPitNF.CodEstabel = Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"]);
                    TMPitNF.NrNotaFis = Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nr-nota-fis"]);
                    TMPitNF.Serie = Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["Serie"]);
                    TMPitNF.NrSeqFat = Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["nr-seq-fat"]);
                    NotaAtual = TMPitNF.NrNotaFis + " - " + TMPitNF.Serie + " - " + TMPitNF.CodEstabel;

                    // Localizar both looks up the row by establishment, invoice, series and
                    // sequence; its answer decides, once the line is computed, whether the row
                    // is updated or inserted.
                    modificaTMP = TMPitNF.Localizar(Banco);

                    TMPitNF.ItCodigo = Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]);
                    TMPitNF.DtEmisNota = Funcoes.convData(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"]);

                    // The reset covers every value field the row carries, so a branch that assigns
                    // nothing leaves 0 rather than the previous line's value.
                    TMPitNF.Cofins = 0;
                    TMPitNF.Comissao = 0;
                    TMPitNF.CustoTotal = 0;
                    TMPitNF.DescFin = 0;
                    TMPitNF.DF = 0;
                    TMPitNF.Frete = 0;
                    TMPitNF.ICMS = 0;
                    TMPitNF.Logistica = 0;
                    TMPitNF.Lucro = 0;
                    TMPitNF.Margem = 0;
                    TMPitNF.OutrosImpostos = 0;
                    TMPitNF.PIS = 0;
                    TMPitNF.ROL = 0;
                    TMPitNF.PercCresc = 0;
                    TMPitNF.DFMatriz = 0;
                    TMPitNF.DFRegional = 0;
                    TMPitNF.PercRoyalty = 0;
                    TMPitNF.PercDescAdd = 0;
                    TMPitNF.PrecoTabela = 0;
                    TMPitNF.Armazenagem = 0;

                    // notaSGI marks the natures 5910, 5911, 6910 and 6911 and their L variants.
                    // These lines end up with no financial discount, cost, logistics, commission,
                    // ICMS, PIS, Cofins or other taxes.
                    bool notaSGI = false;

                    if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "5910" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "5910L" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "6910" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "6910L" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "6911" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "6911L" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "5911L" ||
                        Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "5911")
                    { 
                        notaSGI = true;
                    }

                    // The growth percentage is a 10-character slice at position 1070 of the
                    // customer's char-1 field. Example: vl-merc-liq 1000 and perc-cresc 2.5 give
                    // PercCresc 25.
                    Sql = " SELECT SUBSTRING([char-1], 1070, 10) AS 'perc-cresc' FROM PUB.[emitente] ";
                    Sql += " WHERE [cod-emitente] = " + Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["cod-emitente"]).ToString() + " ";
                    dstExtEmitente = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                    if (DbConEms2Cad.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-it-nota-fisc]: " + DbConEms2Cad.Erro[0].ToString());
                        return false;
                    }

                    if (dstExtEmitente.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-it-nota-fisc] - percentual de crescimento");
                        return false;
                    }

                    if (dstExtEmitente.Tables[0].Rows.Count > 0)
                    {
                        // An empty slice, or no emitente row at all, leaves PercCresc at 0.
                        if (!dstExtEmitente.Tables[0].Rows[0]["perc-cresc"].ToString().Equals("") && dstExtEmitente.Tables[0].Rows[0]["perc-cresc"] != null)
                        {
                            TMPitNF.PercCresc = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstExtEmitente.Tables[0].Rows[0]["perc-cresc"].ToString()) / 100;
                        }
                        else 
                        {
                            TMPitNF.PercCresc = 0;
                        }
                    }
                    else 
                    {
                        TMPitNF.PercCresc = 0;
                    }

                    // Financial discount for ordinary series. The order extension's desc-fin
                    // applies unless it holds -1, which hands over to the customer's
                    // ld-perc-desc-cliente percentage. With no order row the customer percentage
                    // is used, and with neither the discount is 0. Example: vl-merc-liq 1000 and
                    // desc-fin 3 give DescFin 30.
                    if (TMPitNF.Serie != "91" && TMPitNF.Serie != "92")
                    {
                        TMPitNF.DescFin = 0;

                        if (notaSGI)
                        {
                            TMPitNF.DescFin = 0;
                        }
                        else
                        {
                            // The order extension is looked up by the invoice's customer order
                            // number. For non-notaSGI lines of ordinary series this read also
                            // supplies custologistica for the logistics step below.
                            Sql = "SELECT [nr-pedido], [desc-fin], [custologistica] ";
                            Sql += "  FROM pub.[ld-ext-ped-venda] ";
                            Sql += " WHERE [nr-pedido] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nr-pedcli"]).Replace("'", "''") + "' ";
                            dstLdExtPedVenda = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-ped-venda]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdExtPedVenda.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-ped-venda]");
                                return false;
                            }

                            Sql = "SELECT [perc-desc] ";
                            Sql += "  FROM pub.[ld-perc-desc-cliente] ";
                            Sql += " WHERE [cod-emitente] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cod-emitente"]).ToString() + " ";
                            dstLdPercDescCli = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-perc-desc-cliente]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdPercDescCli.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-perc-desc-cliente]");
                                return false;
                            }
                      
                            if (dstLdExtPedVenda.Tables[0].Rows.Count > 0)
                            {
                                // desc-fin = -1 with no customer percentage leaves DescFin at 0.
                                if (Funcoes.getDec(dstLdExtPedVenda.Tables[0].Rows[0]["desc-fin"].ToString()) == -1)
                                {
                                    if (dstLdPercDescCli.Tables[0].Rows.Count > 0)
                                    { 
                                        TMPitNF.DescFin = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstLdPercDescCli.Tables[0].Rows[0]["perc-desc"]) / 100;
                                    }
                                }
                                else
                                {
                                    TMPitNF.DescFin = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstLdExtPedVenda.Tables[0].Rows[0]["desc-fin"]) / 100;
                                }
                            }
                            else
                            {
                                if (dstLdPercDescCli.Tables[0].Rows.Count > 0)
                                {
                                    TMPitNF.DescFin = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstLdPercDescCli.Tables[0].Rows[0]["perc-desc"]) / 100;
                                }
                                else
                                {
                                    TMPitNF.DescFin = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Series 91 and 92 skip the order extension and use only the customer
                        // percentage. They also leave dstLdExtPedVenda holding whatever an earlier
                        // line read, and only the ordinary-series blocks below consult it.
                        TMPitNF.DescFin = 0;

                        if (notaSGI)
                        {
                            TMPitNF.DescFin = 0;
                        }
                        else
                        {
                            Sql = "SELECT [perc-desc] ";
                            Sql += "  FROM pub.[ld-perc-desc-cliente] ";
                            Sql += " WHERE [cod-emitente] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cod-emitente"]).ToString() + " ";
                            dstLdPercDescCli = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-perc-desc-cliente]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdPercDescCli.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-perc-desc-cliente]");
                                return false;
                            }

                            if (dstLdPercDescCli.Tables[0].Rows.Count > 0)
                            {
                                TMPitNF.DescFin = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstLdPercDescCli.Tables[0].Rows[0]["perc-desc"]) / 100;
                            }
                            else
                            {
                                TMPitNF.DescFin = 0;
                            }
                        }
                    }

                    // CustoTotal holds a unit cost until it is multiplied by qt-faturada near the
                    // end; each branch below picks one source for it.
                    TMPitNF.CustoTotal = 0;
                    // The item row supplies base price, group, both families, net weight, char-2
                    // and fiscal classification for the rest of the line.
                    Sql = "SELECT [it-codigo], [preco-base], [ge-codigo], [fm-cod-com], [fm-codigo], [peso-liquido], [char-2], [class-fiscal] ";
                    Sql += "  FROM pub.[item] ";
                    Sql += " WHERE [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' WITH (NOLOCK) ";
                    dstItem = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                    if (DbConEms2Cad.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [item]: " + DbConEms2Cad.Erro[0].ToString());
                        return false;
                    }

                    if (dstItem.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [item]");
                        return false;
                    }

                    // Cost cascade for natures other than 5116. First comes the stock movement of
                    // kind 22 on the emission date at the establishment. If that movement exists
                    // but valor-mat-m is 0, the newest ld-custogerencial cost is used, then the
                    // item-estab unit costs, then the item's base price. With no movement row at
                    // all, the cost stays 0.
                    if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) != "5116")
                    {
                        Sql = "SELECT TOP 1 [it-codigo], [esp-docto], [dt-trans], [cod-estabel], [quantidade], ";
                        Sql += "       CONVERT(SQL_DOUBLE, PRO_ELEMENT([valor-mat-m], 1, 1)) as 'valor-mat-m', ";
                        Sql += "       CONVERT(SQL_DOUBLE, PRO_ELEMENT([valor-mob-m], 1, 1)) as 'valor-mob-m', ";
                        Sql += "       CONVERT(SQL_DOUBLE, PRO_ELEMENT([valor-ggf-m], 1, 1)) as 'valor-ggf-m' ";
                        Sql += "  FROM pub.[movto-estoq] ";
                        Sql += " WHERE [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                        Sql += "   AND [esp-docto] = 22 ";
                        Sql += "   AND [dt-trans] = '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString()) + "' ";
                        Sql += "   AND [cod-estabel] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"]).Replace("'", "''") + "' ";
                        dstMovtoEstoq = DbConEms2Mov.ExecSql(Sql, "ems2mov", Banco);
                        if (DbConEms2Mov.Erro.Count > 0)
                        {
                            Erro.Add("Integração.GetDadosExtItNotaFisc [movto-estoq]: " + DbConEms2Mov.Erro[0].ToString());
                            return false;
                        }

                        if (dstMovtoEstoq.Tables.Count == 0)
                        {
                            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [movto-estoq]");
                            return false;
                        }

                        TMPitNF.CustoTotal = 0;

                        if (dstMovtoEstoq.Tables[0].Rows.Count > 0)
                        {
                            if (Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-mat-m"]) != 0)
                            { 
                                // With valor-mat-m non-zero, a zero total or a zero quantity
                                // leaves the cost at 0 and avoids dividing by zero. Example: 800 +
                                // 150 + 50 over 100 units gives a unit cost of 10.
                                if (Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-mat-m"]) + 
                                    Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-mob-m"]) +
                                    Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-ggf-m"]) == 0 || 
                                    Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["quantidade"]) == 0)
                                { 
                                    teste = Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]);
                                }
                                else 
                                { 
                                    TMPitNF.CustoTotal = (Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-mat-m"]) +
                                        Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-mob-m"]) +
                                        Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["valor-ggf-m"])) / Funcoes.getDec(dstMovtoEstoq.Tables[0].Rows[0]["quantidade"]);
                                }
                            }
                            else 
                            {
                                // This lookup has no date limit and takes the newest cost by
                                // dtvalidadeini, even one that starts after the invoice.
                                Sql = "SELECT TOP 1 [it-codigo], [cod-estabel], [dtvalidadeini], [custo] ";
                                Sql += "  FROM pub.[ld-custogerencial] ";
                                Sql += " WHERE [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                                Sql += "   AND [cod-estabel] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"]).Replace("'", "''") + "' ";
                                Sql += " ORDER BY [dtvalidadeini] DESC";
                                dstCustoGerencial = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                if (DbConEms2Esp.Erro.Count > 0)
                                {
                                    Erro.Add("Integração.GetDadosExtItNotaFisc [ld-custogerencial]: " + DbConEms2Esp.Erro[0].ToString());
                                    return false;
                                }

                                if (dstCustoGerencial.Tables.Count == 0)
                                {
                                    Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-custogerencial]");
                                    return false;
                                }

                                if (dstCustoGerencial.Tables[0].Rows.Count > 0)
                                {
                                    TMPitNF.CustoTotal = Funcoes.getDec(dstCustoGerencial.Tables[0].Rows[0]["custo"]);
                                }
                                else 
                                {
                                    Sql = "SELECT [it-codigo], [cod-estabel], CONVERT(SQL_DOUBLE, PRO_ELEMENT([val-unit-mat-m], 1, 1)) as 'val-unit-mat-m', ";
                                    Sql += "       CONVERT(SQL_DOUBLE, PRO_ELEMENT([val-unit-mob-m], 1, 1)) as 'val-unit-mob-m', ";
                                    Sql += "        CONVERT(SQL_DOUBLE, PRO_ELEMENT([val-unit-ggf-m], 1, 1)) as 'val-unit-ggf-m' ";
                                    Sql += "   FROM pub.[item-estab] ";
                                    Sql += "  WHERE [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                                    Sql += "    AND [cod-estabel] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"]).Replace("'", "''") + "' ";
                                    dstItemEstab = DbConEms2Mov.ExecSql(Sql, "ems2mov", Banco);
                                    if (DbConEms2Mov.Erro.Count > 0)
                                    {
                                        Erro.Add("Integração.GetDadosExtItNotaFisc [item-estab]: " + DbConEms2Mov.Erro[0].ToString());
                                        return false;
                                    }

                                    if (dstItemEstab.Tables.Count == 0)
                                    {
                                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [item-estab]");
                                        return false;
                                    }

                                    // item-estab is used only when its three unit values add up to
                                    // more than 0.
                                    if (dstItemEstab.Tables[0].Rows.Count > 0)
                                    {
                                        if (Funcoes.getDec(dstItemEstab.Tables[0].Rows[0]["val-unit-mat-m"]) +
                                            Funcoes.getDec(dstItemEstab.Tables[0].Rows[0]["val-unit-mob-m"]) +
                                            Funcoes.getDec(dstItemEstab.Tables[0].Rows[0]["val-unit-ggf-m"]) > 0)
                                        {
                                            TMPitNF.CustoTotal = Funcoes.getDec(dstItemEstab.Tables[0].Rows[0]["val-unit-mat-m"]) +
                                                Funcoes.getDec(dstItemEstab.Tables[0].Rows[0]["val-unit-mob-m"]) +
                                                Funcoes.getDec(dstItemEstab.Tables[0].Rows[0]["val-unit-ggf-m"]);
                                        }
                                    }

                                    // preco-base is the last resort when neither the management
                                    // cost nor item-estab gave a positive cost.
                                    if (TMPitNF.CustoTotal == 0)
                                    {
                                        TMPitNF.CustoTotal = Funcoes.getDec(dstItem.Tables[0].Rows[0]["preco-base"]);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //A natureza fiscal 5116 não está gerando movimentação de estoque, custo vem do cadastro de item Datasul
                        Sql = "SELECT TOP 1 [it-codigo], [cod-estabel], [dtvalidadeini], [custo] ";
                        // For nature 5116 the newest management cost valid on or before the
                        // emission date is used, and preco-base when there is none.
                        Sql += "  FROM pub.[ld-custogerencial] ";
                        Sql += " WHERE [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                        Sql += "   AND [cod-estabel] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"]).Replace("'", "''") + "' ";
                        Sql += "   AND [dtvalidadeini] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString()) + "' ";
                        Sql += " ORDER BY [dtvalidadeini] DESC";
                        dstCustoGerencial = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                        if (DbConEms2Esp.Erro.Count > 0)
                        {
                            Erro.Add("Integração.GetDadosExtItNotaFisc [ld-custogerencial]: " + DbConEms2Esp.Erro[0].ToString());
                            return false;
                        }

                        if (dstCustoGerencial.Tables.Count == 0)
                        {
                            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-custogerencial]");
                            return false;
                        }

                        if (dstCustoGerencial.Tables[0].Rows.Count > 0)
                        {
                            TMPitNF.CustoTotal = Funcoes.getDec(dstCustoGerencial.Tables[0].Rows[0]["custo"]);
                        }
                        else 
                        {
                            TMPitNF.CustoTotal = Funcoes.getDec(dstItem.Tables[0].Rows[0]["preco-base"]);
                        }
                    }

                    // Invoices with the natures of notaSGI carry no product cost. This
                    // overrides whatever the cost lookup found above.
                    if (notaSGI)
                    {
                        TMPitNF.CustoTotal = 0;
                    }
                    
                    // Freight applies to ordinary series that have a shipment number: the
                    // shipment's freight per kilo times the kilos billed. Example: vlr-frete-kg
                    // 0.2, qt-faturada 50 and peso-liquido 2 give Frete 20. Without an ld-seq-emb
                    // row, freight is 0.
                    if (TMPitNF.Serie != "91" && TMPitNF.Serie != "92")
                    {
                        TMPitNF.Frete = 0;

                        if (Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cdd-embarq"]) != 0)
                        {
                            Sql = "SELECT [nr-pedcli], [cdd-embarq], [vlr-frete-kg] ";
                            Sql += "  FROM pub.[ld-seq-emb] ";
                            // nr-pedcli goes through getInt before being quoted, so the key is its
                            // numeric text without leading zeros.
                            Sql += " WHERE [nr-pedcli] = '" + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["nr-pedcli"]).ToString() + "' ";
                            Sql += "   AND [cdd-embarq] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cdd-embarq"]).ToString() + " ";
                            dstLdSeqEmb = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-seq-emb]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdSeqEmb.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-seq-emb]");
                                return false;
                            }

                            if (dstLdSeqEmb.Tables[0].Rows.Count > 0)
                            {
                                TMPitNF.Frete = Funcoes.getDec(dstLdSeqEmb.Tables[0].Rows[0]["vlr-frete-kg"]) * 
                                    (Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) * Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]));
                            }
                            else 
                            {
                                TMPitNF.Frete = 0;
                            }
                        }
                    }

                    // Logistics for ordinary series. Without an order extension row, invoices
                    // flagged 's' in ld-ext-nota-fiscal-2 are charged per kilo by state: SP 0.34,
                    // RJ 0.3, BA 0.15, and 0 for other states. With an order row, its
                    // custologistica is the rate per kilo. Example: 50 units of 2 kg to SP give
                    // 100 × 0.34 = 34.
                    if (TMPitNF.Serie != "91" && TMPitNF.Serie != "92")
                    {
                        TMPitNF.Logistica = 0;

                        if (notaSGI)
                        {
                            TMPitNF.Logistica = 0;
                        }
                        else if (dstLdExtPedVenda.Tables[0].Rows.Count == 0)
                        {
                            Sql = "SELECT [nr-nota-fis], [serie], [logistica] ";
                            Sql += "  FROM pub.[ld-ext-nota-fiscal-2] ";
                            Sql += " WHERE [nr-nota-fis] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nr-nota-fis"]).Replace("'", "''") + "' ";
                            Sql += "   AND [serie] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["serie"]).Replace("'", "''") + "' ";
                            dstLdExtNotaFiscal = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-nota-fiscal-2]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdExtNotaFiscal.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-nota-fiscal-2]");
                                return false;
                            }

                            TMPitNF.Logistica = 0;

                            if (dstLdExtNotaFiscal.Tables[0].Rows.Count > 0)
                            {
                                if (Funcoes.getString(dstLdExtNotaFiscal.Tables[0].Rows[0]["logistica"]) == "s")
                                {
                                    if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["estado"]) == "SP")
                                    {
                                        TMPitNF.Logistica = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) *
                                            Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]) * Convert.ToDecimal(0.34);
                                    }
                                    else if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["estado"]) == "RJ")
                                    {
                                        TMPitNF.Logistica = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) *
                                            Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]) * Convert.ToDecimal(0.3);
                                    }
                                    else if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["estado"]) == "BA")
                                    {
                                        TMPitNF.Logistica = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) *
                                            Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]) * Convert.ToDecimal(0.15);
                                    }
                                }
                            }
                        }
                        else
                        {
                            TMPitNF.Logistica = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) *
                                Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]) * Funcoes.getDec(dstLdExtPedVenda.Tables[0].Rows[0]["custologistica"]);
                        }
                    }

                    // repCavalo is the single character at position 1000 of char-1. An "S" there
                    // drops the regional share of the fixed expense from ld-despesa-fixa.
                    Sql = "SELECT [cod-rep], [comis-direta], SUBSTRING([char-1], 1000,1) as repCavalo ";
                    Sql += "  FROM pub.[repres] ";
                    Sql += " WHERE [cod-rep] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-rep"]).Replace("'", "''") + "' ";
                    dstRepres = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                    if (DbConEms2Cad.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [repres]: " + DbConEms2Cad.Erro[0].ToString());
                        return false;
                    }

                    if (dstRepres.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [repres]");
                        return false;
                    }

                    // Commission for ordinary series. It is first worked out as a figure and then
                    // applied as a percentage of the net value after discount. It is 0 when the
                    // representative has no direct commission, when the line is notaSGI, or when
                    // the invoice carries no commission.
                    if (TMPitNF.Serie != "91" && TMPitNF.Serie != "92")
                    {
                        TMPitNF.Comissao = 0;

                        if (Funcoes.getDec(dstRepres.Tables[0].Rows[0]["comis-direta"]) == 0 || notaSGI || Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-comis-nota"]) == 0)
                        {
                            TMPitNF.Comissao = 0;
                        }
                        else 
                        {
                            // perc-desc-pro, perc-fresco and perc-granel come from the
                            // representative extension keyed by the invoice's no-ab-reppri. The
                            // comissao row is keyed by representative, region and sales channel.
                            Sql = "SELECT rep.[nome-abrev], rep.[perc-desc-pro], rep.[perc-fresco], rep.[perc-granel] ";
                            Sql += "  FROM pub.[ld-ext-repres] rep ";
                            Sql += " WHERE [nome-abrev] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["no-ab-reppri"]).Replace("'", "''") + "' ";
                            dstLdRepresExt = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-repres]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdRepresExt.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-repres]");
                                return false;
                            }                    

                            Sql = "SELECT [cod-rep], [nome-ab-reg], [cod-canal-venda], [perc-comis] ";
                            Sql += "  FROM pub.[comissao] ";
                            Sql += " WHERE [cod-rep] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cod-rep"]);
                            Sql += "   AND [nome-ab-reg] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nome-ab-reg"]).Replace("'", "''") + "' ";
                            Sql += "   AND [cod-canal-venda] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-canal-venda"]).Replace("'", "''") + "' ";                                                 
                            dstComissao = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                            if (DbConEms2Cad.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [comissao]: " + DbConEms2Cad.Erro[0].ToString());
                                return false;
                            }

                            if (dstComissao.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [comissao]");
                                return false;
                            }
                                                        
                            // When the representative extension has a perc-desc-pro, a comissao
                            // row supplies perc-comis as long as it does not exceed vl-comis-nota
                            // × 100; otherwise the invoice's own figure is used. Without a
                            // comissao row, the order item's flag decides between perc-desc-pro,
                            // capped the same way, and the direct commission. Example: perc-comis
                            // 2 and vl-comis-nota 0.03 give 2 ≤ 3, so 2 is kept.
                            if (Funcoes.getDec(dstLdRepresExt.Tables[0].Rows[0]["perc-desc-pro"]) != 0)
                            {
                                if (dstComissao.Tables[0].Rows.Count > 0)
                                { 
                                    if (Funcoes.getDec(dstComissao.Tables[0].Rows[0]["perc-comis"]) <= Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-comis-nota"])*100)
                                    {
                                        TMPitNF.Comissao = Funcoes.getDec(dstComissao.Tables[0].Rows[0]["perc-comis"]);
                                    }
                                    else 
                                    {
                                        // This branch yields vl-comis-nota × vl-tot-nota / 100,
                                        // which still goes through the final step below like every
                                        // other branch.
                                        TMPitNF.Comissao = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-comis-nota"]) * Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-tot-nota"])  / 100;
                                    }
                                }
                                else
                                {
                                    // The order item is matched by customer short name, order
                                    // number, sequence and item. Position 100 of its char-2
                                    // decides whether perc-desc-pro applies.
                                    Sql = "SELECT [nome-abrev], [nr-pedcli], [nr-sequencia], [it-codigo], SUBSTRING([char-2],100,1) as 'char-2' ";
                                    Sql += "  FROM pub.[ped-item] ";
                                    Sql += " WHERE [nome-abrev] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nome-ab-cli"]).Replace("'","''") + "' ";
                                    Sql += "   AND [nr-pedcli] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nr-pedcli"]).Replace("'", "''") + "' ";
                                    Sql += "   AND [nr-sequencia] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["nr-seq-ped"]) + " ";
                                    Sql += "   AND [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                                    dstPedItem = DbConEms2Mov.ExecSql(Sql, "ems2mov", Banco);
                                    if (DbConEms2Mov.Erro.Count > 0)
                                    {
                                        Erro.Add("Integração.GetDadosExtItNotaFisc [ped-item]: " + DbConEms2Mov.Erro[0].ToString());
                                        return false;
                                    }

                                    if (dstPedItem.Tables.Count == 0)
                                    {
                                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ped-item]");
                                        return false;
                                    }

                                    if (Funcoes.getString(dstPedItem.Tables[0].Rows[0]["char-2"]) == "S")
                                    {
                                        if (Funcoes.getDec(dstLdRepresExt.Tables[0].Rows[0]["perc-desc-pro"]) <= Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-comis-nota"]) * 100)
                                        {
                                            TMPitNF.Comissao = Funcoes.getDec(dstLdRepresExt.Tables[0].Rows[0]["perc-desc-pro"]);
                                        }
                                        else 
                                        {
                                            TMPitNF.Comissao = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-comis-nota"]) * Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-tot-nota"]) / 100;                                            
                                        }
                                    }
                                    else
                                    {
                                        // Without the flag, the representative's direct commission
                                        // is used.
                                        TMPitNF.Comissao = Funcoes.getDec(dstRepres.Tables[0].Rows[0]["comis-direta"]);
                                    }
                                }
                            }
                            else
                            {
                                // Without perc-desc-pro, the comissao row's percentage is used if
                                // there is one. Otherwise a line-specific rate from
                                // ld-comissao-rep-linha applies when the representative has any
                                // such rows, falling back to comis-direta. With no such rows,
                                // groups below 70 use perc-fresco, families 1020, 1090 and 2020
                                // use perc-granel, and everything else uses comis-direta.
                                if (dstComissao.Tables[0].Rows.Count > 0)
                                {
                                    TMPitNF.Comissao = Funcoes.getDec(dstComissao.Tables[0].Rows[0]["perc-comis"]);                             
                                }
                                else
                                {
                                    //procura linha do item
                                    Sql = "SELECT * FROM PUB.[ld-comissao-rep-linha] WHERE [cod-rep] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cod-rep"]) + " ";
                                    dstLdComissaoRepLinha = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                    if (DbConEms2Esp.Erro.Count > 0)
                                    {
                                        Erro.Add("Integração.GetDadosExtItNotaFisc [ped-item]: " + DbConEms2Esp.Erro[0].ToString());
                                        return false;
                                    }

                                    if (dstLdComissaoRepLinha.Tables.Count == 0)
                                    {
                                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ped-item]");
                                        return false;
                                    }

                                    if (dstLdComissaoRepLinha.Tables[0].Rows.Count > 0)
                                    {
                                        // The item's group, category and line codes select the
                                        // rate row for this representative. A missing ld-ext-item
                                        // row or a missing rate falls back to comis-direta.
                                        Sql = "SELECT [cod-gr-linha],[cod-cat-linha],[cod-linha] FROM PUB.[ld-ext-item] WHERE [it-codigo]='" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                                        dstLdExtItem = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                        if (DbConEms2Esp.Erro.Count > 0)
                                        {
                                            Erro.Add("Integração.GetDadosExtItNotaFisc [ped-item]: " + DbConEms2Esp.Erro[0].ToString());
                                            return false;
                                        }

                                        if (dstLdExtItem.Tables.Count == 0)
                                        {
                                            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ped-item]");
                                            return false;
                                        }

                                        if (dstLdExtItem.Tables[0].Rows.Count > 0)
                                        {
                                            Sql = "SELECT [perc-comissao] FROM PUB.[ld-comissao-rep-linha] " +
                                                " WHERE [cod-gr-linha] = " + Funcoes.getInt(dstLdExtItem.Tables[0].Rows[0]["cod-gr-linha"]) +
                                                "   AND [cod-cat-linha] = " + Funcoes.getInt(dstLdExtItem.Tables[0].Rows[0]["cod-cat-linha"]) +
                                                "   AND [cod-linha] = " + Funcoes.getInt(dstLdExtItem.Tables[0].Rows[0]["cod-linha"]) +
                                                "   AND [cod-rep] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cod-rep"]) + " ";
                                            dstLdPercComissao = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                            if (DbConEms2Esp.Erro.Count > 0)
                                            {
                                                Erro.Add("Integração.GetDadosExtItNotaFisc [ped-item]: " + DbConEms2Esp.Erro[0].ToString());
                                                return false;
                                            }

                                            if (dstLdPercComissao.Tables.Count == 0)
                                            {
                                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ped-item]");
                                                return false;
                                            }

                                            if (dstLdPercComissao.Tables[0].Rows.Count > 0)
                                            {
                                                TMPitNF.Comissao = Funcoes.getDec(dstLdPercComissao.Tables[0].Rows[0]["perc-comissao"]);
                                            }
                                            else
                                            {
                                                TMPitNF.Comissao = Funcoes.getDec(dstRepres.Tables[0].Rows[0]["comis-direta"]);                                        
                                            }
                                        }
                                        else
                                        {
                                            TMPitNF.Comissao = Funcoes.getDec(dstRepres.Tables[0].Rows[0]["comis-direta"]);                                    
                                        }
                                    }
                                    else
                                    {
                                        // Group and commercial family decide the fallback rate
                                        // when the representative has no line rates.
                                        if (Funcoes.getInt(dstItem.Tables[0].Rows[0]["ge-codigo"]) < 70)
                                        {
                                            TMPitNF.Comissao = Funcoes.getDec(dstLdRepresExt.Tables[0].Rows[0]["perc-fresco"]);
                                        }
                                        else if (Funcoes.getInt(dstItem.Tables[0].Rows[0]["fm-cod-com"]) == 1020 ||
                                            Funcoes.getInt(dstItem.Tables[0].Rows[0]["fm-cod-com"]) == 1090 ||
                                            Funcoes.getInt(dstItem.Tables[0].Rows[0]["fm-cod-com"]) == 2020)
                                        {
                                            TMPitNF.Comissao = Funcoes.getDec(dstLdRepresExt.Tables[0].Rows[0]["perc-granel"]);
                                        }
                                        else
                                        {
                                            TMPitNF.Comissao = Funcoes.getDec(dstRepres.Tables[0].Rows[0]["comis-direta"]);
                                        }
                                    }
                                }
                            }

                            // Comissao, as set above, is applied as a percentage of the net value
                            // after discount. Example: vl-merc-liq 1000, DescFin 30 and Comissao 3
                            // give 970 × 0.03 = 29.1.
                            TMPitNF.Comissao = (Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) - TMPitNF.DescFin) * (TMPitNF.Comissao / 100);
                        }
                        
                    }

                    // ICMS, PIS and Cofins restart at 0 for each line before their rates are
                    // looked up.
                    TMPitNF.ICMS = 0;
                    TMPitNF.PIS = 0;
                    TMPitNF.Cofins = 0;

                    // Presumed ICMS percentages per item and establishment. No row means a rate of
                    // 0.
                    Sql = "SELECT [it-codigo], [cod-estabel], [percicmspresumido], [percicmspresumidointer] ";
                    Sql += "  FROM pub.[ld-ext-item-uni-estab] ";
                    Sql += " WHERE [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).Replace("'", "''") + "' ";
                    Sql += "   AND [cod-estabel] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"]).Replace("'", "''") + "' ";
                    dstLdExtItemUniEstab = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                    if (DbConEms2Esp.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-item-uni-estab]: " + DbConEms2Esp.Erro[0].ToString());
                        return false;
                    }

                    if (dstLdExtItemUniEstab.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-item-uni-estab]");
                        return false;
                    }

                    TMPitNF.ICMS = 0;
                    
                    if (dstLdExtItemUniEstab.Tables[0].Rows.Count == 0)
                    {
                        PercICMSPres = 0;
                    }
                    else
                    { 
                        // The first character of the nature picks the column: '5' means
                        // percicmspresumido, anything else percicmspresumidointer. Example: 5101
                        // with 12 stored gives 0.12.
                        if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]).Substring(0, 1).Equals("5"))
                        {
                            PercICMSPres = Funcoes.getDec(dstLdExtItemUniEstab.Tables[0].Rows[0]["percicmspresumido"]) / 100;
                        }
                        else
                        {
                            PercICMSPres = Funcoes.getDec(dstLdExtItemUniEstab.Tables[0].Rows[0]["percicmspresumidointer"]) / 100;
                        }
                    }

                    // ICMS choice. With no presumed rate and cd-trib-icm other than 3, the
                    // invoice's own ICMS is used. With a rate, invoice ICMS non-zero and
                    // cd-trib-icm not 3, it is the net value times the rate. Nature 5116 always
                    // uses the rate, and anything else stays 0. Example: a rate of 0.12 on 1000
                    // gives 120.
                    if (PercICMSPres == 0 && Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cd-trib-icm"]) != 3)
                    {
                        TMPitNF.ICMS = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-icms-it"]);
                    }
                    else if (Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-icms-it"]) != 0 && Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cd-trib-icm"]) != 3)
                    {
                        TMPitNF.ICMS = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * PercICMSPres;
                    }
                    else if (Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]) == "5116")
                    {
                        TMPitNF.ICMS = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * PercICMSPres;
                    }

                    // Series 91 and 92 always take the invoice ICMS, overriding the choice above.
                    if (TMPitNF.Serie == "91" || TMPitNF.Serie == "92")
                    {
                        TMPitNF.ICMS = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-icms-it"]);
                    }

                    Sql = "SELECT [nat-operacao], CONVERT(SQL_DOUBLE, PRO_ELEMENT([perc-pis], 1, 1)) as 'perc-pis', ";
                    Sql += "       CONVERT(SQL_DOUBLE, PRO_ELEMENT([per-fin-soc], 1, 1)) as 'per-fin-soc' ";
                    Sql += "  FROM pub.[natur-oper] ";
                    Sql += " WHERE [nat-operacao] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nat-operacao"]).Replace("'", "''") + "' ";
                    dstNaturOper = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
                    if (DbConEms2Cad.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [natur-oper]: " + DbConEms2Cad.Erro[0].ToString());
                        return false;
                    }

                    if (dstNaturOper.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [natur-oper]");
                        return false;
                    }


                    // PIS and Cofins start from the nature's percentages applied to the net value.
                    // Example: perc-pis 1.65 on 1000 gives 16.5, and per-fin-soc 7.6 gives 76.
                    TMPitNF.PIS = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstNaturOper.Tables[0].Rows[0]["perc-pis"]) / 100;

                    if (Funcoes.getString(dstItem.Tables[0].Rows[0]["char-2"]) != "")
                    {
                        // When char-2 is filled and positions 51-52 hold "11", the item's own
                        // rates replace the nature's: PIS from positions 29-34 and Cofins from
                        // 35-39. A non-empty char-2 shorter than 53 characters throws here.
                        if (Funcoes.getString(dstItem.Tables[0].Rows[0]["char-2"]).Substring(51, 2) == "11")
                        {
                            // Items classified 0302, 0303 or 0304 and invoiced before a fixed
                            // cut-off date keep the nature's rate.
                            if ((Funcoes.getString(dstItem.Tables[0].Rows[0]["class-fiscal"]).Substring(0, 4).Equals("0302") ||
                                Funcoes.getString(dstItem.Tables[0].Rows[0]["class-fiscal"]).Substring(0, 4).Equals("0303") ||
                                Funcoes.getString(dstItem.Tables[0].Rows[0]["class-fiscal"]).Substring(0, 4).Equals("0304"))
                                && Convert.ToDateTime(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString()) < Convert.ToDateTime("13/03/2013"))
                            {
                                //fica com o valor da nota-fiscal
                            }
                            else 
                            { 
                                // Example: a char-2 slice of 1.65 on a net value of 1000 gives PIS
                                // 16.5.
                                TMPitNF.PIS = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(Funcoes.getString(dstItem.Tables[0].Rows[0]["char-2"]).Substring(29, 6)) / 100;
                            }
                        }
                    }
                    TMPitNF.Cofins = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstNaturOper.Tables[0].Rows[0]["per-fin-soc"]) / 100;

                    if (Funcoes.getString(dstItem.Tables[0].Rows[0]["char-2"]) != "")
                    {
                        if (Funcoes.getString(dstItem.Tables[0].Rows[0]["char-2"]).Substring(51, 2) == "11")
                        {
                            if ((Funcoes.getString(dstItem.Tables[0].Rows[0]["class-fiscal"]).Substring(0, 4).Equals("0302") ||
                                Funcoes.getString(dstItem.Tables[0].Rows[0]["class-fiscal"]).Substring(0, 4).Equals("0303") ||
                                Funcoes.getString(dstItem.Tables[0].Rows[0]["class-fiscal"]).Substring(0, 4).Equals("0304"))
                                && Convert.ToDateTime(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString()) < Convert.ToDateTime("13/03/2013"))
                            {
                                //fica com o valor da nota-fiscal
                            }
                            else 
                            { 
                                TMPitNF.Cofins = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(Funcoes.getString(dstItem.Tables[0].Rows[0]["char-2"]).Substring(35, 5)) / 100;
                            }
                        }
                    }

                    // notaSGI clears the three taxes after both rate sources have been applied, so
                    // neither source can leave a value behind.
                    if (notaSGI)
                    {
                        TMPitNF.PIS = 0;
                        TMPitNF.Cofins = 0;
                        TMPitNF.ICMS = 0;
                    }

                    // ld-ext-empresa is read with TOP 1 and no filter, so one company-wide rate
                    // applies to every line. Example: 1.5 on 1000 gives OutrosImpostos 15.
                    Sql = "SELECT TOP 1 [outros-impostos] ";
                    Sql += "  FROM pub.[ld-ext-empresa] ";
                    dstLdExtEmpresa = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                    if (DbConEms2Esp.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [ext-empresa]: " + DbConEms2Esp.Erro[0].ToString());
                        return false;
                    }

                    if (dstLdExtEmpresa.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ext-empresa]");
                        return false;
                    }

                    TMPitNF.OutrosImpostos = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstLdExtEmpresa.Tables[0].Rows[0]["outros-impostos"]) / 100;

                    if (notaSGI)
                    {
                        TMPitNF.OutrosImpostos = 0;
                    }

                    TMPitNF.Armazenagem = 0;


                    // Storage cost per kilo: the newest vlarmazenagem for the establishment that
                    // starts on or before the emission date, times the kilos billed. cod-estabel
                    // is concatenated without quotes. Armazenagem is stored, but it is not part of
                    // Lucro or ROL.
                    Sql = "SELECT [vlarmazenagem] ";
                    Sql += "  FROM pub.[ld-despesa-armazenagem] ";
                    Sql += " WHERE [cod-estabel] = " + dstItNotaFisc.Tables[0].Rows[i]["cod-estabel"];
                    Sql += "   AND [dt-ini-validade] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString());
                    Sql += "' ORDER BY [dt-ini-validade] DESC ";
                    dstLdDespesaArmazenag.Clear();
                    dstLdDespesaArmazenag = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                    if (DbConEms2Esp.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [ld-despesa-arnazenagem]: " + DbConEms2Esp.Erro[0].ToString());
                        return false;
                    }

                    if (dstLdDespesaArmazenag.Tables[0].Rows.Count > 0)
                    {
                        TMPitNF.Armazenagem = Funcoes.getDec(dstLdDespesaArmazenag.Tables[0].Rows[0]["vlarmazenagem"]) *
                            Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) * Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]);
                    }

                    TMPitNF.DF = 0;

                    // Because && binds tighter than ||, this reads as (group test && Banco ==
                    // "sqlserver") || Banco == "cavalo". On "sqlserver" the item must pass one of
                    // the group or family tests, while on "cavalo" every item enters the block.
                    if (
                    (
                        Funcoes.getDec(dstItem.Tables[0].Rows[0]["ge-codigo"]) >= 60 || //Pescados
                        Funcoes.getDec(dstItem.Tables[0].Rows[0]["ge-codigo"]) == 27 || //Carnes
                        Funcoes.getDec(dstItem.Tables[0].Rows[0]["ge-codigo"]) == 28 || //Derivados
                        Funcoes.getDec(dstItem.Tables[0].Rows[0]["ge-codigo"]) == 29 || //Frango Abatido
                        Funcoes.getString(dstItem.Tables[0].Rows[0]["it-codigo"]) == "603789" || //Filé de Peixe
                        (
                            Funcoes.getString(dstItem.Tables[0].Rows[0]["fm-codigo"]) == "15150" && Funcoes.getString(dstItem.Tables[0].Rows[0]["fm-cod-com"]) == "7000" ||
                            Funcoes.getDec(dstItem.Tables[0].Rows[0]["ge-codigo"]) == 41 && Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["cod-rep"]).Equals("220")
                        )
                    )
                    && Banco == "sqlserver" || Banco == "cavalo"
                    )
                    {
                        // Invoices before a fixed cut-off date skip every DF lookup and keep DF at
                        // 0.
                        if (Convert.ToDateTime(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString()) < Convert.ToDateTime("01/09/2010"))
                        { 
                            //tem que continuar o processamento como se n fosse feito o calculo de df
                        }
                        else 
                        { 
                            // Lookup order: first a family exception valid on the emission date.
                            // Failing that, ld-df-item for the customer's channel, region and
                            // area, then the same with area 0, then with region and area 0.
                            // Failing those, ld-despesa-fixa for channel and region. Each step
                            // takes the newest start date on or before the emission date.
                            Sql = "SELECT [df] ";
                            Sql += "  FROM pub.[ld-df-excecao] ";
                            Sql += " WHERE [fm-codigo] = " + Funcoes.getInt(dstItem.Tables[0].Rows[0]["fm-codigo"]).ToString() + "";
                            Sql += "   AND [dt-ini-validade] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString()) + "' ";
                            Sql += "   AND [dt-fim-validade] >= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString());
                            Sql += "' ORDER BY [dt-ini-validade] DESC ";
                            dstLdDfExcecao = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                            if (DbConEms2Esp.Erro.Count > 0)
                            {
                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-df-excecao]: " + DbConEms2Esp.Erro[0].ToString());
                                return false;
                            }

                            if (dstLdDfExcecao.Tables.Count == 0)
                            {
                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-df-excecao]");
                                return false;
                            }

                            // An exception row wins outright: its df goes to DF and DFMatriz, and
                            // DFRegional is 0.
                            if (dstLdDfExcecao.Tables[0].Rows.Count > 0)
                            {
                                TMPitNF.DF = Funcoes.getDec(dstLdDfExcecao.Tables[0].Rows[0]["df"]);
                                TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfExcecao.Tables[0].Rows[0]["df"]);
                                TMPitNF.DFRegional = 0;
                            }
                            else
                            {
                                // The customer's channel, region and area come from ext-emitente
                                // and key every later ld-df-item and ld-despesa-fixa lookup.
                                Sql = "SELECT [cod-canal], [cod-regiao], [cod-area] ";
                                Sql += "  FROM pub.[ext-emitente] ";
                                Sql += " WHERE [cod-emitente] = " + Funcoes.getInt(dstItNotaFisc.Tables[0].Rows[i]["cod-emitente"]).ToString() + " ";
                                dstRegiao = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                if (DbConEms2Esp.Erro.Count > 0)
                                {
                                    Erro.Add("Integração.GetDadosExtItNotaFisc [ld-regiao-venda]: " + DbConEms2Esp.Erro[0].ToString());
                                    return false;
                                }

                                if (dstRegiao.Tables.Count == 0)
                                {
                                    Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-regiao-venda]");
                                    return false;
                                }

                                // A customer without an ext-emitente row ends the line here.
                                // continue skips the rest of the calculation and the save, so no
                                // temp row is written for that line.
                                if (dstRegiao.Tables[0].Rows.Count == 0)
                                {
                                    continue;
                                }

                                Sql = "SELECT [df], [df-regional]  ";
                                Sql += "  FROM pub.[ld-df-item] ";
                                Sql += " WHERE [cod-canal] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-canal"]);
                                Sql += "   AND [cod-regiao] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-regiao"]);
                                Sql += "   AND [cod-area] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-area"]);
                                Sql += "   AND [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"].ToString()).Replace("'", "''");
                                Sql += "'  AND [dt-ini-val] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString());
                                Sql += "' ORDER BY [dt-ini-val] DESC ";
                                dstLdDfItem = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                if (DbConEms2Esp.Erro.Count > 0)
                                {
                                    Erro.Add("Integração.GetDadosExtItNotaFisc [ld-df-item]: " + DbConEms2Esp.Erro[0].ToString());
                                    return false;
                                }

                                if (dstLdDfItem.Tables.Count == 0)
                                {
                                    Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-despesaadmcomreg2]");
                                    return false;
                                }

                                // A hit sets DF to df plus df-regional and keeps the two parts
                                // apart in DFMatriz and DFRegional. Example: df 0.4 and
                                // df-regional 0.1 give DF 0.5 per kilo.
                                if (dstLdDfItem.Tables[0].Rows.Count > 0)
                                {
                                    TMPitNF.DF = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df"]) + Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                    TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df"]);
                                    TMPitNF.DFRegional = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                }
                                else
                                {
                                    // Second attempt: the same channel and region with cod-area 0.
                                    Sql = "SELECT [df], [df-regional]  ";
                                    Sql += "  FROM pub.[ld-df-item] ";
                                    Sql += " WHERE [cod-canal] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-canal"]);
                                    Sql += "   AND [cod-regiao] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-regiao"]);
                                    Sql += "   AND [cod-area] = 0 ";
                                    Sql += "   AND [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"].ToString()).Replace("'", "''");
                                    Sql += "'  AND [dt-ini-val] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString());
                                    Sql += "' ORDER BY [dt-ini-val] DESC ";
                                    dstLdDfItem.Clear();
                                    dstLdDfItem = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                    if (DbConEms2Esp.Erro.Count > 0)
                                    {
                                        Erro.Add("Integração.GetDadosExtItNotaFisc [ld-df-item]: " + DbConEms2Esp.Erro[0].ToString());
                                        return false;
                                    }

                                    if (dstLdDfItem.Tables.Count == 0)
                                    {
                                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-despesaadmcomreg3]");
                                        return false;
                                    }

                                    if (dstLdDfItem.Tables[0].Rows.Count > 0)
                                    {
                                        TMPitNF.DF = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df"]) + Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                        TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df"]);
                                        TMPitNF.DFRegional = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                    }
                                    else
                                    {
                                        // Third attempt: the channel alone, with region and area
                                        // both 0.
                                        Sql = "SELECT [df], [df-regional]  ";
                                        Sql += "  FROM pub.[ld-df-item] ";
                                        Sql += " WHERE [cod-canal] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-canal"]);
                                        Sql += "   AND [cod-regiao] = 0 ";
                                        Sql += "   AND [cod-area] = 0 ";
                                        Sql += "   AND [it-codigo] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"].ToString()).Replace("'", "''");
                                        Sql += "'  AND [dt-ini-val] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString());
                                        Sql += "' ORDER BY [dt-ini-val] DESC ";
                                        dstLdDfItem.Clear();
                                        dstLdDfItem = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                        if (DbConEms2Esp.Erro.Count > 0)
                                        {
                                            Erro.Add("Integração.GetDadosExtItNotaFisc [ld-df-item]: " + DbConEms2Esp.Erro[0].ToString());
                                            return false;
                                        }

                                        if (dstLdDfItem.Tables.Count == 0)
                                        {
                                            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-despesaadmcomreg4]");
                                            return false;
                                        }

                                        if (dstLdDfItem.Tables[0].Rows.Count > 0)
                                        {
                                            TMPitNF.DF = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df"]) + Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                            TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df"]);
                                            TMPitNF.DFRegional = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                        }
                                        else
                                        {
                                            // Last resort: the fixed-expense table by channel and
                                            // region, newest start date first, with df-matriz and
                                            // df-regional split the same way. Without a row, DF
                                            // stays 0.
                                            Sql = "SELECT [df-matriz], [df-regional]  ";
                                            Sql += "  FROM pub.[ld-despesa-fixa] ";
                                            Sql += " WHERE [cod-canal] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-canal"]);
                                            Sql += "   AND [cod-regiao] = " + Funcoes.getInt(dstRegiao.Tables[0].Rows[0]["cod-regiao"]);
                                            Sql += "   AND [dt-ini-validade] <= '" + Funcoes.getDataSql(dstItNotaFisc.Tables[0].Rows[i]["dt-emis-nota"].ToString());
                                            Sql += "' ORDER BY [dt-ini-validade] DESC ";
                                            dstLdDfItem.Clear();
                                            dstLdDfItem = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                                            if (DbConEms2Esp.Erro.Count > 0)
                                            {
                                                Erro.Add("Integração.GetDadosExtItNotaFisc [ld-despesa-fixa]: " + DbConEms2Esp.Erro[0].ToString());
                                                return false;
                                            }

                                            if (dstLdDfItem.Tables.Count == 0)
                                            {
                                                Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-despesaadmcomreg5]");
                                                return false;
                                            }
                                            if (dstLdDfItem.Tables[0].Rows.Count > 0)
                                            {
                                                // A flag of S keeps only df-matriz; any other value
                                                // adds df-regional.
                                                if (Funcoes.getString(dstRepres.Tables[0].Rows[0]["repCavalo"]) == "S")
                                                {
                                                    TMPitNF.DF = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-matriz"]);
                                                    TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-matriz"]);
                                                    TMPitNF.DFRegional = 0;
                                                }
                                                else
                                                {
                                                    TMPitNF.DF = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-matriz"]) + Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                                    TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-matriz"]);
                                                    TMPitNF.DFRegional = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                                }

                                                // For this family pair on "sqlserver", the regional
                                                // part is always added back, even for a
                                                // representative flagged in repCavalo.
                                                if (Funcoes.getString(dstItem.Tables[0].Rows[0]["fm-codigo"]) == "15150" && Funcoes.getString(dstItem.Tables[0].Rows[0]["fm-cod-com"]) == "7000" && Banco == "sqlserver")
                                                {
                                                    TMPitNF.DF = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-matriz"]) + Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                                    TMPitNF.DFMatriz = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-matriz"]);
                                                    TMPitNF.DFRegional = Funcoes.getDec(dstLdDfItem.Tables[0].Rows[0]["df-regional"]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //df sempre = 0 quando for nota de bacalhau
                    if (Funcoes.getDec(dstItem.Tables[0].Rows[0]["ge-codigo"]) == 85 && Banco == "sqlserver")
                    {
                        // This applies only on "sqlserver" and only after every lookup, so group
                        // 85 always ends with 0 in all three DF fields.
                        TMPitNF.DF = 0;
                        TMPitNF.DFMatriz = 0;
                        TMPitNF.DFRegional = 0;
                    }

                    // Unit values become line totals: cost times quantity, and the DF values times
                    // quantity times net weight. Example: a unit cost of 10 × 50 = 500, and DF 0.5
                    // × 50 × 2 = 50.
                    TMPitNF.CustoTotal = TMPitNF.CustoTotal * Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]);
                    TMPitNF.DF = TMPitNF.DF * Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) * Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]);
                    TMPitNF.DFMatriz = TMPitNF.DFMatriz * Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) * Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]);
                    TMPitNF.DFRegional = TMPitNF.DFRegional * Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["qt-faturada"]) * Funcoes.getDec(dstItem.Tables[0].Rows[0]["peso-liquido"]);

                    // Lucro subtracts cost, DF, freight, commission, logistics, ICMS, PIS, Cofins,
                    // discount and other taxes from the net value. PercCresc, Armazenagem,
                    // PercRoyalty and PercDescAdd are not deducted. With the figures traced above:
                    // 500 + 50 + 20 + 29.1 + 34 + 120 + 16.5 + 76 + 30 + 15 = 890.6, so Lucro is
                    // 109.4.
                    TMPitNF.Lucro = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) -
                        (TMPitNF.CustoTotal + TMPitNF.DF + TMPitNF.Frete + TMPitNF.Comissao + TMPitNF.Logistica + TMPitNF.ICMS + TMPitNF.PIS + TMPitNF.Cofins + TMPitNF.DescFin + TMPitNF.OutrosImpostos);
                    // ROL deducts only taxes and discount: 1000 − 120 − 76 − 16.5 − 30 − 15 =
                    // 742.5, so Margem = 109.4 / 742.5 × 100 ≈ 14.73. A ROL of zero gives a Margem
                    // of 0 instead of a division by zero.
                    TMPitNF.ROL = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) - TMPitNF.ICMS - TMPitNF.Cofins - TMPitNF.PIS - TMPitNF.DescFin - TMPitNF.OutrosImpostos;
                    if (TMPitNF.ROL != 0)
                    {
                        TMPitNF.Margem = TMPitNF.Lucro / TMPitNF.ROL * 100;
                    }
                    else
                    {
                        TMPitNF.Margem = 0;
                    }

                    // The royalty rate comes from ld-ext-item; the item code passes through getDec
                    // before being quoted. Example: 2 on 1000 gives PercRoyalty 20; an empty value
                    // or no row gives 0.
                    Sql = " SELECT [perc-royalt] FROM PUB.[ld-ext-item] WHERE [it-codigo] = '" + Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["it-codigo"]).ToString() + "' ";
                    dstExtEmitente = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                    if (DbConEms2Esp.Erro.Count > 0)
                    {
                        Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-it-nota-fisc]: " + DbConEms2Esp.Erro[0].ToString());
                        return false;
                    }

                    if (dstExtEmitente.Tables.Count == 0)
                    {
                        Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-it-nota-fisc]");
                        return false;
                    }

                    if (dstExtEmitente.Tables[0].Rows.Count > 0)
                    {
                        if (!dstExtEmitente.Tables[0].Rows[0]["perc-royalt"].ToString().Equals("") && dstExtEmitente.Tables[0].Rows[0]["perc-royalt"] != null)
                        {
                            TMPitNF.PercRoyalty = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstExtEmitente.Tables[0].Rows[0]["perc-royalt"].ToString()) / 100;
                        }
                        else 
                        {
                            TMPitNF.PercRoyalty = 0;
                        }
                    }
                    else 
                    {
                        TMPitNF.PercRoyalty = 0;
                    }

                    // The order extension is read again here for desc-fin-add. The earlier read for
                    // desc-fin did not select that column.
                    if (TMPitNF.Serie != "91" && TMPitNF.Serie != "92")
                    { 
                        //Calcuos para ajustar desconto finaceiro
                        Sql = "SELECT [nr-pedido], [desc-fin-add], [custologistica] ";
                        Sql += "  FROM pub.[ld-ext-ped-venda] ";
                        Sql += " WHERE [nr-pedido] = '" + Funcoes.getString(dstItNotaFisc.Tables[0].Rows[i]["nr-pedcli"]).Replace("'", "''") + "' ";
                        dstLdExtPedVenda = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                        if (DbConEms2Esp.Erro.Count > 0)
                        {
                            Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-ped-venda-add]: " + DbConEms2Esp.Erro[0].ToString());
                            return false;
                        }

                        if (dstLdExtPedVenda.Tables.Count == 0)
                        {
                            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-ped-venda-add]");
                            return false;
                        }

                        // ext-emitente's perc-desc plays the same part for desc-fin-add that
                        // ld-perc-desc-cliente plays for desc-fin: it is used when the order holds
                        // -1 or when there is no order row. Example: desc-fin-add 1 on 1000 gives
                        // PercDescAdd 10.
                        Sql = "SELECT [perc-desc] ";
                        Sql += "  FROM pub.[ext-emitente] ";
                        Sql += " WHERE [cod-emitente] = " + Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["cod-emitente"]).ToString() + " ";
                        dstExtEmitente = DbConEms2Esp.ExecSql(Sql, "ems2espe", Banco);
                        if (DbConEms2Esp.Erro.Count > 0)
                        {
                            Erro.Add("Integração.GetDadosExtItNotaFisc [ld-ext-it-nota-fisc]: " + DbConEms2Esp.Erro[0].ToString());
                            return false;
                        }

                        if (dstExtEmitente.Tables.Count == 0)
                        {
                            Erro.Add("Integrar.GetDadosExtItNotaFisc: Erro execução SQL [ld-ext-it-nota-fisc]");
                            return false;
                        }

                        if (dstLdExtPedVenda.Tables[0].Rows.Count > 0)
                        {
                            // -1 with no ext-emitente row leaves PercDescAdd at its reset value of
                            // 0.
                            if (Funcoes.getDec(dstLdExtPedVenda.Tables[0].Rows[0]["desc-fin-add"].ToString()) == -1)
                            {
                                if (dstExtEmitente.Tables[0].Rows.Count > 0)
                                {
                                    TMPitNF.PercDescAdd = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstExtEmitente.Tables[0].Rows[0]["perc-desc"]) / 100;
                                }
                            }
                            else
                            {
                                TMPitNF.PercDescAdd = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstLdExtPedVenda.Tables[0].Rows[0]["desc-fin-add"]) / 100;
                            }
                        }
                        else
                        {
                            if (dstExtEmitente.Tables[0].Rows.Count > 0)
                            {
                                TMPitNF.PercDescAdd = Funcoes.getDec(dstItNotaFisc.Tables[0].Rows[i]["vl-merc-liq"]) * Funcoes.getDec(dstExtEmitente.Tables[0].Rows[0]["perc-desc"]) / 100;
                            }
                            else
                            {
                                TMPitNF.PercDescAdd = 0;
                            }
                        }
                    }
                    else
                    {
                        TMPitNF.PercDescAdd = 0;
                    }

                    // Updates the row that Localizar found, or inserts a new one. Either failure
                    // returns false with the temp row's error list as Erro.
                    if (modificaTMP == true)
                    {
                        if (!TMPitNF.Modificar(Banco))
                        {
                            Erro = TMPitNF.Erro;
                            return false;
                        }
                    }
                    else
                    {
                        if (!TMPitNF.Incluir(Banco))
                        {
                            Erro = TMPitNF.Erro;
                            return false;
                        }
                    }
                }
            }
        }

        // Both conditions must hold, so the delete starts at whichever is later, DataIni or
        // 2011-01-01. With DataIni = 2010-06-01, only rows dated 2011-01-01 and later are removed
        // and copied back in from the temp rows; older rows stay as they are. The DELETE and the
        // INSERT travel in one batch, so the permanent table is rebuilt in a single round trip.
        Sql = " BEGIN " +
              " DELETE FROM ldp_ld_ext_it_nota_fisc " +
              " WHERE DtEmisNota >= '" + Funcoes.getDataSql(DataIni) + "' " +
              "   AND DtEmisNota >= '2011-01-01'" +
              " INSERT INTO ldp_ld_ext_it_nota_fisc " +
              " SELECT * FROM ldp_ld_ext_it_nota_fisc_temp " +
              " WHERE DtEmisNota >= '2011-01-01'" +
              " END ";

        // The permanent table is rewritten only after every line has been saved. A failure earlier
        // leaves that table as it was, with a partly filled temp table that the next run empties
        // at its start.
        dbAcess.execQueryUpdate(Sql, Banco);
        if (dbAcess.Erros.Count > 0)
        {
            Erros.Add("ldp_ld_ext_it_nota_fisc.Atualiza dados Temp: " + dbAcess.Erros[0].ToString());
            return false;
        }
        else
        {
            // The temp table is emptied only when the copy succeeded, so after a failed copy the
            // temp rows stay until the next run clears them.
            Sql = " DELETE FROM ldp_ld_ext_it_nota_fisc_temp ";
            dbAcess.execQueryUpdate(Sql, Banco);
            if (dbAcess.Erros.Count > 0)
            {
                Erros.Add("ldp_ld_ext_it_nota_fisc_temp.Limpar: " + dbAcess.Erros[0].ToString());
                return false;
            }
        }

        return true;
    }
    #endregion

    #region Integração SITE
    /// <summary>
    /// Upserts every ldp_familia row of the Banco database into cms_produto_especie on "tag", keyed
    /// by fmCodigo as the id. New rows are inserted with that explicit id and with published, ordem
    /// and empresa_id fixed at 1, and an empty scientific name.
    /// </summary>
    public bool IntegFamiliaSite(string Banco)
    {
        Erro.Clear();

        DataSet dstLdpFamilia = new DataSet();
        DataSet dstVerifica = new DataSet();

        Sql = "select * from ldp_familia ";
        dstLdpFamilia = dbAcess.execSql(Sql, Banco);
        if (dbAcess.Erros.Count > 0)
        {
            Erro.Add("Integração.IntegFamiliaSite [ldp_familia]: " + dbAcess.Erros[0].ToString());
            return false;
        }

        if (dstLdpFamilia.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegFamiliaSite: Erro execução SQL [ldp_familia]");
            return false;
        }

        if (dstLdpFamilia.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < dstLdpFamilia.Tables[0].Rows.Count; i++)
        {
            // The id is concatenated as the number from getInt; the lookup decides between insert
            // and update.
            Sql = "SELECT * FROM cms_produto_especie WHERE ID=" + Funcoes.getInt(dstLdpFamilia.Tables[0].Rows[i]["fmCodigo"]) + " ";
            dstVerifica = dbAcess.execSql(Sql, "tag");
            if (dbAcess.Erros.Count > 0)
            {
                Erro = dbAcess.Erros;
                return false;
            }

            if (dstVerifica.Tables[0].Rows.Count == 0)
            {
                // IDENTITY_INSERT is switched on and off within the same batch so the family code
                // itself becomes the id, which IntegProdutoSite later stores as especie_id.
                Sql = "SET IDENTITY_INSERT cms_produto_especie ON " +
                " INSERT INTO cms_produto_especie " +
                "        (id,nome,abreviacao,descricao,published,ordem,empresa_id,nome_cientifico) " +
                "        VALUES " +
                "        (@id,@nome,@abreviacao,@descricao,1,1,1,'')    " +
                " SET IDENTITY_INSERT cms_produto_especie OFF";

                dbAcess.addParam("@id", Funcoes.getInt(dstLdpFamilia.Tables[0].Rows[i]["fmCodigo"]));
                dbAcess.addParam("@nome", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));
                // abreviacao replaces spaces, dots and slashes with hyphens and lowercases the
                // text. Example: "Peixe Br/Inteiro" becomes "peixe-br-inteiro".
                dbAcess.addParam("@abreviacao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]).Replace(" ", "-").Replace(".", "-").Replace("/", "-").ToLower());
                dbAcess.addParam("@descricao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            {
                // The update rewrites name, abreviacao and description, and leaves published,
                // ordem and empresa_id as they are.
                Sql = "UPDATE cms_produto_especie SET " +
                "       nome=@nome,abreviacao=@abreviacao,descricao=@descricao " +
                " WHERE id=@id";
                dbAcess.addParam("@id", Funcoes.getInt(dstLdpFamilia.Tables[0].Rows[i]["fmCodigo"]));
                dbAcess.addParam("@nome", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));
                dbAcess.addParam("@abreviacao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]).Replace(" ", "-").Replace(".", "-").Replace("/", "-").ToLower());
                dbAcess.addParam("@descricao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Same pattern as IntegFamiliaSite, for ldp_fam_comerc into cms_produto_linha, keyed by
    /// fmCodCom. The code later becomes linha_id on cms_produto.
    /// </summary>
    public bool IntegLinhasSite(string Banco)
    {
        Erro.Clear();

        DataSet dstLdpFamilia = new DataSet();
        DataSet dstVerifica = new DataSet();

        Sql = "select * from ldp_fam_comerc ";
        dstLdpFamilia = dbAcess.execSql(Sql, Banco);
        if (dbAcess.Erros.Count > 0)
        {
            Erro.Add("Integração.IntegLinhaSite [ldp_fam_comerc]: " + dbAcess.Erros[0].ToString());
            return false;
        }

        if (dstLdpFamilia.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegLinhaSite: Erro execução SQL [ldp_fam_comerc]");
            return false;
        }

        if (dstLdpFamilia.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < dstLdpFamilia.Tables[0].Rows.Count; i++)
        {
            Sql = "SELECT * FROM cms_produto_linha WHERE ID=" + Funcoes.getInt(dstLdpFamilia.Tables[0].Rows[i]["fmCodCom"]) + " ";
            dstVerifica = dbAcess.execSql(Sql, "tag");
            if (dbAcess.Erros.Count > 0)
            {
                Erro = dbAcess.Erros;
                return false;
            }

            if (dstVerifica.Tables[0].Rows.Count == 0)
            {
                // New lines get tipo 'A' and published, ordem and empresa_id of 1, with the code
                // forced in as the id, as for families.
                Sql = "SET IDENTITY_INSERT cms_produto_linha ON " +
                " INSERT INTO cms_produto_linha " +
                "        (id,nome,tipo,abreviacao,published,ordem,empresa_id) " +
                "        VALUES " +
                "        (@id,@nome,'A',@abreviacao,1,1,1)" +
                " SET IDENTITY_INSERT cms_produto_linha OFF";

                dbAcess.addParam("@id", Funcoes.getInt(dstLdpFamilia.Tables[0].Rows[i]["fmCodCom"]));
                dbAcess.addParam("@nome", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));
                dbAcess.addParam("@abreviacao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]).Replace(" ", "-").Replace(".", "-").Replace("/", "-").ToLower());

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            {
                Sql = "UPDATE cms_produto_linha SET " +
                "       nome=@nome,abreviacao=@abreviacao " +
                " WHERE id=@id";
                dbAcess.addParam("@id", Funcoes.getInt(dstLdpFamilia.Tables[0].Rows[i]["fmCodCom"]));
                dbAcess.addParam("@nome", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));
                dbAcess.addParam("@abreviacao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]).Replace(" ", "-").Replace(".", "-").Replace("/", "-").ToLower());
                dbAcess.addParam("@descricao", Funcoes.getString(dstLdpFamilia.Tables[0].Rows[i]["descricao"]));

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Publishes product sheets to "tag". Families and lines go first; then each active item in
    /// groups 60 to 79 gets one cms_produto row and one cms_produto_nutricional row, assembled from
    /// the item table and the MKT characteristic sheets. Items without a descrica characteristic
    /// are left out. The method stops with false at the first failure.
    /// </summary>
    public bool IntegProdutoSite(DbAcessoProgress DbConEms2Cad, string Banco)
    {
        // Families and lines are upserted first, so the especie_id and linha_id values written
        // below have already been written as ids on "tag".
        if (IntegFamiliaSite(Banco) == false)
        {
            return false;
        }

        if (IntegLinhasSite(Banco) == false)
        {
            return false;
        }

        // Erro is cleared only after the two helpers succeed, so a failure in either of them
        // returns with its message intact.
        Erro.Clear();

        DataSet dstLdpItem = new DataSet();
        DataSet dstItCarac = new DataSet();
        DataSet dstItMsgCarac = new DataSet();
        DataSet dstItensTag = new DataSet();
        DataSet dstVerifica = new DataSet();
        // Products keyed by item code. stProdutoTAG is a struct, so reading produtos[item] yields
        // a copy; each pass removes the key and adds the changed copy back. Without that re-add
        // the change would be lost.
        Dictionary<string, stProdutoTAG> produtos = new Dictionary<string, stProdutoTAG>();

        string item = "";
        string cdComp = "";

        // Only items with cod-obsoleto 1 are read. The three characteristic queries below restrict
        // their items with the same filter, so every code they return is a key in the dictionary.
        Sql = "SELECT [it-codigo], [ge-codigo], [fm-codigo], [fm-cod-com] ";
        Sql += "  FROM PUB.[item] ";
        Sql += " WHERE [ge-codigo] >= 60 ";
        Sql += "   AND [ge-codigo] <= 79 ";
        Sql += "   AND [cod-obsoleto] = 1 WITH (NOLOCK) ";
        dstLdpItem = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegProdutoSite [item]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstLdpItem.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegProdutoSite: Erro execução SQL [item]");
            return false;
        }

        if (dstLdpItem.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        stProdutoTAG itemTAG;
        // A fresh struct per item makes every field start as null.
        for (int i = 0; i < dstLdpItem.Tables[0].Rows.Count; i++)
        {
            itemTAG = new stProdutoTAG();
            itemTAG.codigo = Funcoes.getString(dstLdpItem.Tables[0].Rows[i]["it-codigo"].ToString());
            itemTAG.especie = Funcoes.getString(dstLdpItem.Tables[0].Rows[i]["fm-codigo"].ToString());
            itemTAG.linha = Funcoes.getString(dstLdpItem.Tables[0].Rows[i]["fm-cod-com"].ToString());
            // tipoPescado comes from the family code: "1040" gives FÁCIL, other codes starting
            // with 1 give PEIXES, codes starting with 2 give CAMARÕES, and anything else gives
            // MOLUSCOS E OUTROS. An empty family code throws on Substring.
            if (itemTAG.especie == "1040")
            {
                itemTAG.tipoPescado = "FÁCIL";
            }
            else if (itemTAG.especie.Substring(0, 1) == "1")
            {
                itemTAG.tipoPescado = "PEIXES";
            }
            else if (itemTAG.especie.Substring(0, 1) == "2")
            {
                itemTAG.tipoPescado = "CAMARÕES";
            }
            else
            {
                itemTAG.tipoPescado = "MOLUSCOS E OUTROS";
            }
            // Add throws on a duplicate key, so each item code must appear only once in the
            // result.
            produtos.Add(itemTAG.codigo, itemTAG);
        }

        // General characteristics: each row fills one field of the product record, chosen by
        // cd-comp, and the value is always the observacao text.
        Sql = "SELECT [it-codigo], [observacao], [cd-comp], [cd-folha] ";
        Sql += "  FROM PUB.[it-carac-tec] ";
        Sql += " WHERE [cd-folha] = 'MKT' ";
        Sql += "   AND [cd-comp] IN ('descrica','codinter','corte','classif','congelam', " +
                                 " 'pembind','cembind','lembind','aembind','qtpctcx','pmaster', " +
                                 " 'lmaster','cmaster','amaster','pembmast','marca','dum14','ean13', " +
                                 " 'ncm','palletba','palletal','nomecien','validade','conserva', " +
                                 " 'registro','tempmine','mododesc','tipoemb') ";
        Sql += "   AND [it-codigo] IN (SELECT [it-codigo] FROM PUB.[item] WHERE [ge-codigo] >= 60 AND [ge-codigo] <= 79 AND [cod-obsoleto] = 1) ";

        dstItCarac = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegProdutoSite [it-carac-tec]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstItCarac.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegProdutoSite: Erro execução SQL [it-carac-tec]");
            return false;
        }

        // With no general characteristics at all, the method ends here with true and writes no
        // product, not even products that have nutritional data.
        if (dstItCarac.Tables[0].Rows.Count == 0)
        {
            return true;
        }

        for (int i = 0; i < dstItCarac.Tables[0].Rows.Count; i++)
        {
            item = "";
            cdComp = "";
            item = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["it-codigo"].ToString());
            cdComp = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["cd-comp"].ToString());
            itemTAG = new stProdutoTAG();
            // The indexer throws for a code that was not read above; the item subquery keeps the
            // two sets of codes matched.
            itemTAG = produtos[item];
            produtos.Remove(item);

            // cd-comp is lowercased before matching, so 'Descrica' and 'DESCRICA' both fill the
            // name.
            switch (cdComp.ToLower())
            {
                case "descrica":
                    itemTAG.nome = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    itemTAG.abreviacao = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString()).ToLower();
                    // abreviacao lowercases the name, turns spaces into hyphens, removes dots,
                    // slashes, double and single quotes, and strips the listed accents. Example:
                    // "Filé de Peixe 1/2" becomes "file-de-peixe-12".
                    itemTAG.abreviacao = itemTAG.abreviacao.Replace(" ", "-").Replace(".", "").Replace("/", "").Replace("\"", "").Replace("é", "e").Replace("ã", "a");
                    itemTAG.abreviacao = itemTAG.abreviacao.Replace("á", "a").Replace("í", "i").Replace("ó", "o").Replace("ú", "u").Replace("õ", "o").Replace("'", "").Replace("ç", "c");
                    break;
                case "codinter":
                    itemTAG.codInterno = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "corte":
                    itemTAG.corCodigo = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "classif":
                    itemTAG.classif = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "congelam":
                    itemTAG.congelam = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "pembind":
                    itemTAG.pesoEmbInd = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "cembind":
                    itemTAG.compEmbInd = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "lembind":
                    itemTAG.larguraEmbInd = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "aembind":
                    itemTAG.alturaEmbInd = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "qtpctcx":
                    itemTAG.qtdUnidCx = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "pmaster":
                    itemTAG.pesoMaster = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "lmaster":
                    itemTAG.larguraMaster = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "cmaster":
                    itemTAG.compMaster = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "amaster":
                    itemTAG.alturaMaster = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "pembmast":
                    itemTAG.pesoEmbMaster = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "marca":
                    itemTAG.marca = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "dum14":
                    itemTAG.dum14 = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "ean13":
                    itemTAG.ean13 = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "ncm":
                    itemTAG.ncm = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "palletba":
                    itemTAG.palletBase = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "palletal":
                    itemTAG.palletAl = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "nomecien":
                    itemTAG.nomeCient = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "validade":
                    itemTAG.validade = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "conserva":
                    itemTAG.conserva = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "registro":
                    itemTAG.registro = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "tempmine":
                    itemTAG.tempMinima = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "tipoemb":
                    itemTAG.tipoEmb = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "mododesc":
                    itemTAG.modoCongelam = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                default:
                    break;
            }
            // Adding back under itemTAG.codigo puts the changed copy under the same key, because
            // codigo was set from that key.
            produtos.Add(itemTAG.codigo, itemTAG);
        }

        // Long texts from it-msg-carac, cut to 1000 characters in the query, fill the description.
        // They also overwrite conserva and modoCongelam read from it-carac-tec, because this pass
        // runs later.
        Sql = "SELECT [it-codigo], SUBSTRING([msg-exp],1,1000) as 'msg-exp', [cd-comp], [cd-folha] ";
        Sql += "  FROM PUB.[it-msg-carac] ";
        Sql += " WHERE [cd-folha] = 'MKT' AND [cd-comp] in ('caract','conserva','modesc') ";
        Sql += "   AND [it-codigo] IN (SELECT [it-codigo] FROM PUB.[item] WHERE [ge-codigo] >= 60 AND [ge-codigo] <= 79 AND [cod-obsoleto] = 1) ";
        dstItMsgCarac = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegProdutoSite [it-msg-carac]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstItMsgCarac.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegProdutoSite: Erro execução SQL [it-msg-carac]");
            return false;
        }

        // Unlike the first pass, an empty result does not end the method; the loop simply runs
        // zero times.
        for (int p = 0; p < dstItMsgCarac.Tables[0].Rows.Count; p++)
        {
            item = "";
            cdComp = "";
            item = Funcoes.getString(dstItMsgCarac.Tables[0].Rows[p]["it-codigo"].ToString());
            cdComp = Funcoes.getString(dstItMsgCarac.Tables[0].Rows[p]["cd-comp"].ToString());
            itemTAG = new stProdutoTAG();
            itemTAG = produtos[item];
            produtos.Remove(item);

            // This switch matches cd-comp exactly, without lowercasing.
            switch (cdComp)
            {
                case "caract":
                    itemTAG.descricao = Funcoes.getString(dstItMsgCarac.Tables[0].Rows[p]["msg-exp"].ToString());
                    break;
                case "conserva":
                    itemTAG.conserva = Funcoes.getString(dstItMsgCarac.Tables[0].Rows[p]["msg-exp"].ToString());
                    break;
                case "modesc":
                    itemTAG.modoCongelam = Funcoes.getString(dstItMsgCarac.Tables[0].Rows[p]["msg-exp"].ToString());
                    break;

                default:
                    break;
            }
            produtos.Add(itemTAG.codigo, itemTAG);
        }

        // Nutrition facts: each cd-comp sets one nutritional field. The switch below is
        // case-sensitive, which is why InVlEner and INVlEner, INGordTO and INGordTo, and INGordSA
        // and INGordSa share a case.
        Sql = "SELECT [it-codigo], [observacao], [cd-comp], [cd-folha] ";
        Sql += "  FROM PUB.[it-carac-tec] ";
        Sql += " WHERE [cd-folha] = 'MKT' ";
        Sql += "   AND [cd-comp] IN ('INPorcao','InVlEner','INVlEneP','INCarbo','INCarbP','INProtei', " +
                                " 'INProteP','INGordTO','INGordTP','INGordSA','INGordSP','INGordTr', " +
                                " 'INGorTrP','INFibAli','INFibAlP','INSodio','INSodioP','DietaBas') ";
        Sql += "   AND [it-codigo] IN (SELECT [it-codigo] FROM PUB.[item] WHERE [ge-codigo] >= 60 AND [ge-codigo] <= 79 AND [cod-obsoleto] = 1) ";
        dstItCarac = DbConEms2Cad.ExecSql(Sql, "ems2cad", Banco);
        if (DbConEms2Cad.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegProdutoSite [it-carac-tec]: " + DbConEms2Cad.Erro[0].ToString());
            return false;
        }

        if (dstItCarac.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegProdutoSite: Erro execução SQL [it-carac-tec]");
            return false;
        }

        for (int i = 0; i < dstItCarac.Tables[0].Rows.Count; i++)
        {
            item = "";
            cdComp = "";
            item = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["it-codigo"].ToString());
            cdComp = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["cd-comp"].ToString());
            itemTAG = new stProdutoTAG();
            itemTAG = produtos[item];
            produtos.Remove(item);

            switch (cdComp)
            {
                case "INPorcao":
                    itemTAG.porcao = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "InVlEner":
                case "INVlEner":
                    itemTAG.valEner = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INVlEneP":
                    itemTAG.valEnerP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INCarbo":
                    itemTAG.carbo = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INCarbP":
                    itemTAG.carboP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INProtei":
                    itemTAG.protei = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INProteP":
                    itemTAG.proteiP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INGordTO":
                case "INGordTo":
                    itemTAG.gordTot = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INGordTP":
                    itemTAG.gordTotP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INGordSA":
                case "INGordSa":
                    itemTAG.gordSat = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INGordSP":
                    itemTAG.gordSatP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INGordTr":
                    itemTAG.gordTran = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INGorTrP":
                    itemTAG.gordTranP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INFibAli":
                    itemTAG.fibra = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INFibAlP":
                    itemTAG.fibraP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INSodio":
                    itemTAG.sodio = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "INSodioP":
                    itemTAG.sodioP = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;
                case "DietaBas":
                    itemTAG.dieta = Funcoes.getString(dstItCarac.Tables[0].Rows[i]["observacao"].ToString());
                    break;

                default:
                    break;
            }
            produtos.Add(itemTAG.codigo, itemTAG);
        }

        // The final pass writes each product, and ProdutoAtual names the one in progress when a
        // failure returns false.
        foreach (string cd in produtos.Keys)
        {
            itemTAG = new stProdutoTAG();
            itemTAG = produtos[cd];
            ProdutoAtual = cd;

            // A product without a name gets neither a cms_produto row nor a nutritional row.
            if (itemTAG.nome == null || itemTAG.nome == "")
            {
                continue;
            }

            // pro_codigo is the key on the "tag" side for both cms_produto and
            // cms_produto_nutricional.
            Sql = "SELECT * FROM CMS_PRODUTO WHERE pro_codigo='" + itemTAG.codigo.Replace("'", "''") + "' ";
            dstItensTag = dbAcess.execSql(Sql, "tag");
            if (dbAcess.Erros.Count > 0)
            {
                Erro = dbAcess.Erros;
                return false;
            }

            // New products are inserted with published 0, ordem 1 and empresa_id 1. The update
            // leaves those columns alone, so whatever values they hold on the "tag" side survive
            // later runs.
            if (dstItensTag.Tables[0].Rows.Count == 0)
            {
                Sql = "INSERT INTO cms_produto " +
                "        (nome,abreviacao,descricao,pro_codigo,pro_cod_interno,cor_codigo,pro_classifica, " +
                "         pro_congelamento,pro_peso_emb_individual,pro_comp_emb_individual,pro_largura_emb_individual, " +
                "         pro_altura_emb_individual,pro_qtd_unidade_caixa,pro_largura_master,pro_comp_master, " +
                "         pro_altura_master,pro_peso_emb_master,mar_codigo,pro_dum14,pro_ean13,pro_ncm, " +
                "         pro_pallet_base,pro_pallet_altura,pro_nome_cientifico, " +
                "         pro_registro_sif,pro_temp_min_exp,pro_tipo_embalagem, " +
                "         pro_tipo_pescado,published,ordem,linha_id,especie_id,empresa_id,pro_peso_master) " +
                "        VALUES " +
                "        (@nome,@abreviacao,@descricao,@pro_codigo,@pro_cod_interno,@cor_codigo,@pro_classifica, " +
                "         @pro_congelamento,@pro_peso_emb_individual,@pro_comp_emb_individual,@pro_largura_emb_individual, " +
                "         @pro_altura_emb_individual,@pro_qtd_unidade_caixa,@pro_largura_master,@pro_comp_master, " +
                "         @pro_altura_master,@pro_peso_emb_master,@mar_codigo,@pro_dum14,@pro_ean13,@pro_ncm, " +
                "         @pro_pallet_base,@pro_pallet_altura,@pro_nome_cientifico, " +
                "         @pro_registro_sif,@pro_temp_min_exp,@pro_tipo_embalagem, " +
                "        @pro_tipo_pescado,0,1,@linha_id,@especie_id,1,@pro_peso_master)";

                dbAcess.addParam("@nome", itemTAG.nome);
                dbAcess.addParam("@abreviacao", itemTAG.abreviacao);
                dbAcess.addParam("@descricao", itemTAG.descricao);
                dbAcess.addParam("@pro_codigo", itemTAG.codigo);
                // Overlong text here is not cut. A codInterno over 30 characters, a corCodigo,
                // classif or congelam over 15, or a tempMinima or marca over 20 is replaced by a
                // single space, while null stays null.
                dbAcess.addParam("@pro_cod_interno", itemTAG.codInterno == null ? null : itemTAG.codInterno.Length > 30 ? " " : itemTAG.codInterno);
                dbAcess.addParam("@cor_codigo", itemTAG.corCodigo == null ? null : itemTAG.corCodigo.Length > 15 ? " " : itemTAG.corCodigo);
                dbAcess.addParam("@pro_classifica", itemTAG.classif == null ? null : itemTAG.classif.Length > 15 ? " " : itemTAG.classif);
                dbAcess.addParam("@pro_congelamento", itemTAG.congelam == null ? null : itemTAG.congelam.Length > 15 ? " " : itemTAG.congelam);
                dbAcess.addParam("@pro_peso_emb_individual", itemTAG.pesoEmbInd);
                dbAcess.addParam("@pro_comp_emb_individual", itemTAG.compEmbInd);
                dbAcess.addParam("@pro_largura_emb_individual", itemTAG.larguraEmbInd);
                dbAcess.addParam("@pro_altura_emb_individual", itemTAG.alturaEmbInd);
                dbAcess.addParam("@pro_qtd_unidade_caixa", itemTAG.qtdUnidCx);
                dbAcess.addParam("@pro_largura_master", itemTAG.larguraMaster);
                dbAcess.addParam("@pro_comp_master", itemTAG.compMaster);
                dbAcess.addParam("@pro_altura_master", itemTAG.alturaMaster);
                dbAcess.addParam("@pro_peso_emb_master", itemTAG.pesoEmbMaster);
                dbAcess.addParam("@pro_peso_master", itemTAG.pesoMaster);
                dbAcess.addParam("@pro_nome_cientifico", itemTAG.nomeCient);
                dbAcess.addParam("@pro_registro_sif", itemTAG.registro);
                dbAcess.addParam("@pro_temp_min_exp", itemTAG.tempMinima == null ? null : itemTAG.tempMinima.Length > 20 ? " " : itemTAG.tempMinima);
                dbAcess.addParam("@pro_tipo_embalagem", itemTAG.tipoEmb);
                dbAcess.addParam("@pro_tipo_pescado", itemTAG.tipoPescado);
                dbAcess.addParam("@linha_id", itemTAG.linha);
                dbAcess.addParam("@especie_id", itemTAG.especie);
                dbAcess.addParam("@mar_codigo", itemTAG.marca == null ? null : itemTAG.marca.Length > 20 ? " " : itemTAG.marca);
                dbAcess.addParam("@pro_dum14", itemTAG.dum14);
                dbAcess.addParam("@pro_ean13", itemTAG.ean13);
                dbAcess.addParam("@pro_ncm", itemTAG.ncm);
                dbAcess.addParam("@pro_pallet_base", itemTAG.palletBase);
                dbAcess.addParam("@pro_pallet_altura", itemTAG.palletAl);

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            { 
                // The update also sets pro_codigo to its own value; published, ordem and
                // empresa_id are not touched.
                Sql = "UPDATE cms_produto SET " +
                "       nome=@nome,abreviacao=@abreviacao,descricao=@descricao,pro_codigo=@pro_codigo, " +
                "       pro_cod_interno=@pro_cod_interno,cor_codigo=@cor_codigo,pro_classifica=@pro_classifica, " +
                "       pro_congelamento=@pro_congelamento,pro_peso_emb_individual=@pro_peso_emb_individual, " +
                "       pro_comp_emb_individual=@pro_comp_emb_individual,pro_largura_emb_individual=@pro_largura_emb_individual, " +
                "       pro_altura_emb_individual=@pro_altura_emb_individual,pro_qtd_unidade_caixa=@pro_qtd_unidade_caixa, " +
                "       pro_largura_master=@pro_largura_master,pro_comp_master=@pro_comp_master, " +
                "       pro_altura_master=@pro_altura_master,pro_peso_emb_master=@pro_peso_emb_master,mar_codigo=@mar_codigo, " +
                "       pro_dum14=@pro_dum14,pro_ean13=@pro_ean13,pro_ncm=@pro_ncm,pro_peso_master=@pro_peso_master, " +
                "       pro_pallet_base=@pro_pallet_base,pro_pallet_altura=@pro_pallet_altura, " +
                "       pro_nome_cientifico=@pro_nome_cientifico, " +
                "       pro_registro_sif=@pro_registro_sif,pro_temp_min_exp=@pro_temp_min_exp, " +
                "       pro_tipo_embalagem=@pro_tipo_embalagem," +
                "       pro_tipo_pescado=@pro_tipo_pescado,linha_id=@linha_id,especie_id=@especie_id " +
                " WHERE pro_codigo=@pro_codigo";

                dbAcess.addParam("@nome", itemTAG.nome);
                dbAcess.addParam("@abreviacao", itemTAG.abreviacao);
                dbAcess.addParam("@descricao", itemTAG.descricao);
                dbAcess.addParam("@pro_codigo", itemTAG.codigo);
                dbAcess.addParam("@pro_cod_interno", itemTAG.codInterno == null ? null : itemTAG.codInterno.Length > 30 ? " " : itemTAG.codInterno);
                dbAcess.addParam("@cor_codigo", itemTAG.corCodigo == null ? null : itemTAG.corCodigo.Length > 15 ? " " : itemTAG.corCodigo);
                dbAcess.addParam("@pro_classifica", itemTAG.classif == null ? null : itemTAG.classif.Length > 15 ? " " : itemTAG.classif);
                dbAcess.addParam("@pro_congelamento", itemTAG.congelam == null ? null : itemTAG.congelam.Length > 15 ? " " : itemTAG.congelam);
                dbAcess.addParam("@pro_peso_emb_individual", itemTAG.pesoEmbInd);
                dbAcess.addParam("@pro_comp_emb_individual", itemTAG.compEmbInd);
                dbAcess.addParam("@pro_largura_emb_individual", itemTAG.larguraEmbInd);
                dbAcess.addParam("@pro_altura_emb_individual", itemTAG.alturaEmbInd);
                dbAcess.addParam("@pro_qtd_unidade_caixa", itemTAG.qtdUnidCx);
                dbAcess.addParam("@pro_largura_master", itemTAG.larguraMaster);
                dbAcess.addParam("@pro_comp_master", itemTAG.compMaster);
                dbAcess.addParam("@pro_altura_master", itemTAG.alturaMaster);
                dbAcess.addParam("@pro_peso_emb_master", itemTAG.pesoEmbMaster);
                dbAcess.addParam("@pro_peso_master", itemTAG.pesoMaster);
                dbAcess.addParam("@pro_nome_cientifico", itemTAG.nomeCient);
                dbAcess.addParam("@pro_registro_sif", itemTAG.registro);
                dbAcess.addParam("@pro_temp_min_exp", itemTAG.tempMinima == null ? null : itemTAG.tempMinima.Length > 20 ? " " : itemTAG.tempMinima);
                dbAcess.addParam("@pro_tipo_embalagem", itemTAG.tipoEmb);
                dbAcess.addParam("@pro_tipo_pescado", itemTAG.tipoPescado);
                dbAcess.addParam("@linha_id", itemTAG.linha);
                dbAcess.addParam("@especie_id", itemTAG.especie);
                dbAcess.addParam("@mar_codigo", itemTAG.marca == null ? null : itemTAG.marca.Length > 20 ? " " : itemTAG.marca);
                dbAcess.addParam("@pro_dum14", itemTAG.dum14);
                dbAcess.addParam("@pro_ean13", itemTAG.ean13);
                dbAcess.addParam("@pro_ncm", itemTAG.ncm);
                dbAcess.addParam("@pro_pallet_base", itemTAG.palletBase);
                dbAcess.addParam("@pro_pallet_altura", itemTAG.palletAl);

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }

            //Dados Nutricionais do Produto
            Sql = "SELECT * FROM CMS_PRODUTO_NUTRICIONAL WHERE pro_codigo='" + itemTAG.codigo.Replace("'", "''") + "' ";
            dstItensTag = dbAcess.execSql(Sql, "tag");
            if (dbAcess.Erros.Count > 0)
            {
                Erro = dbAcess.Erros;
                return false;
            }

            // The nutritional row is keyed by pro_codigo as well. Missing values go in as empty
            // strings rather than null: a product without INSodio stores "" in pro_in_sodio.
            if (dstItensTag.Tables[0].Rows.Count == 0)
            {
                Sql = "INSERT INTO cms_produto_nutricional " +
                "      (pro_codigo,pro_in_porcao,pro_in_val_energetico,pro_in_val_energ_perc, " +
                "      pro_in_carboidratos,pro_in_carb_perc,pro_in_proteinas,pro_in_prot_perc, " +
                "      pro_in_gord_totais,pro_in_gord_tot_perc,pro_in_gord_saturadas, " +
                "      pro_in_gord_sat_perc,pro_in_gord_trans,pro_in_gord_trans_perc, " +
                "      pro_in_fibra_alimentar,pro_in_fibra_alim_perc,pro_in_sodio, " +
                "      pro_in_sodio_perc,pro_in_dieta_base,published,empresa_id) " +
                "      VALUES " +
                "      (@pro_codigo,@pro_in_porcao,@pro_in_val_energetico,@pro_in_val_energ_perc, " +
                "      @pro_in_carboidratos,@pro_in_carb_perc,@pro_in_proteinas,@pro_in_prot_perc, " +
                "      @pro_in_gord_totais,@pro_in_gord_tot_perc,@pro_in_gord_saturadas, " +
                "      @pro_in_gord_sat_perc,@pro_in_gord_trans,@pro_in_gord_trans_perc, " +
                "      @pro_in_fibra_alimentar,@pro_in_fibra_alim_perc,@pro_in_sodio, " +
                "      @pro_in_sodio_perc,@pro_in_dieta_base,1,1) ";

                dbAcess.addParam("@pro_codigo", itemTAG.codigo);
                dbAcess.addParam("@pro_in_porcao", itemTAG.porcao == null ? "" : itemTAG.porcao);
                dbAcess.addParam("@pro_in_val_energetico", itemTAG.valEner == null ? "" : itemTAG.valEner);
                dbAcess.addParam("@pro_in_val_energ_perc", itemTAG.valEnerP == null ? "" : itemTAG.valEnerP);
                dbAcess.addParam("@pro_in_carboidratos", itemTAG.carbo == null ? "" : itemTAG.carbo);
                dbAcess.addParam("@pro_in_carb_perc", itemTAG.carboP == null ? "" : itemTAG.carboP);
                dbAcess.addParam("@pro_in_proteinas", itemTAG.protei == null ? "" : itemTAG.protei);
                dbAcess.addParam("@pro_in_prot_perc", itemTAG.proteiP == null ? "" : itemTAG.proteiP);
                dbAcess.addParam("@pro_in_gord_totais", itemTAG.gordTot == null ? "" : itemTAG.gordTot);
                dbAcess.addParam("@pro_in_gord_tot_perc", itemTAG.gordTotP == null ? "" : itemTAG.gordTotP);
                dbAcess.addParam("@pro_in_gord_saturadas", itemTAG.gordSat == null ? "" : itemTAG.gordSat);
                dbAcess.addParam("@pro_in_gord_sat_perc", itemTAG.gordSatP == null ? "" : itemTAG.gordSatP);
                dbAcess.addParam("@pro_in_gord_trans", itemTAG.gordTran == null ? "" : itemTAG.gordTran);
                dbAcess.addParam("@pro_in_gord_trans_perc", itemTAG.gordTranP == null ? "" : itemTAG.gordTranP);
                dbAcess.addParam("@pro_in_fibra_alimentar", itemTAG.fibra == null ? "" : itemTAG.fibra);
                dbAcess.addParam("@pro_in_fibra_alim_perc", itemTAG.fibraP == null ? "" : itemTAG.fibraP);
                dbAcess.addParam("@pro_in_sodio", itemTAG.sodio == null ? "" : itemTAG.sodio);
                dbAcess.addParam("@pro_in_sodio_perc", itemTAG.sodioP == null ? "" : itemTAG.sodioP);
                dbAcess.addParam("@pro_in_dieta_base", itemTAG.dieta == null ? "" : itemTAG.dieta);

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
            else
            { 
                Sql = "UPDATE cms_produto_nutricional SET" +
                "     pro_in_porcao=@pro_in_porcao,pro_in_val_energetico=@pro_in_val_energetico, " +
                "     pro_in_val_energ_perc=@pro_in_val_energ_perc,pro_in_carboidratos=@pro_in_carboidratos, " +
                "     pro_in_carb_perc=@pro_in_carb_perc,pro_in_proteinas=@pro_in_proteinas, " +
                "     pro_in_prot_perc=@pro_in_prot_perc,pro_in_gord_totais=@pro_in_gord_totais, " +
                "     pro_in_gord_tot_perc=@pro_in_gord_tot_perc,pro_in_gord_saturadas=@pro_in_gord_saturadas, " +
                "     pro_in_gord_sat_perc=@pro_in_gord_sat_perc,pro_in_gord_trans=@pro_in_gord_trans, " +
                "     pro_in_gord_trans_perc=@pro_in_gord_trans_perc,pro_in_fibra_alimentar=@pro_in_fibra_alimentar, " +
                "     pro_in_fibra_alim_perc=@pro_in_fibra_alim_perc,pro_in_sodio=@pro_in_sodio, " +
                "     pro_in_sodio_perc=@pro_in_sodio_perc,pro_in_dieta_base=@pro_in_dieta_base " +
                " WHERE pro_codigo=@pro_codigo";

                dbAcess.addParam("@pro_codigo", itemTAG.codigo);
                dbAcess.addParam("@pro_in_porcao", itemTAG.porcao == null ? "" : itemTAG.porcao);
                dbAcess.addParam("@pro_in_val_energetico", itemTAG.valEner == null ? "" : itemTAG.valEner);
                dbAcess.addParam("@pro_in_val_energ_perc", itemTAG.valEnerP == null ? "" : itemTAG.valEnerP);
                dbAcess.addParam("@pro_in_carboidratos", itemTAG.carbo == null ? "" : itemTAG.carbo);
                dbAcess.addParam("@pro_in_carb_perc", itemTAG.carboP == null ? "" : itemTAG.carboP);
                dbAcess.addParam("@pro_in_proteinas", itemTAG.protei == null ? "" : itemTAG.protei);
                dbAcess.addParam("@pro_in_prot_perc", itemTAG.proteiP == null ? "" : itemTAG.proteiP);
                dbAcess.addParam("@pro_in_gord_totais", itemTAG.gordTot == null ? "" : itemTAG.gordTot);
                dbAcess.addParam("@pro_in_gord_tot_perc", itemTAG.gordTotP == null ? "" : itemTAG.gordTotP);
                dbAcess.addParam("@pro_in_gord_saturadas", itemTAG.gordSat == null ? "" : itemTAG.gordSat);
                dbAcess.addParam("@pro_in_gord_sat_perc", itemTAG.gordSatP == null ? "" : itemTAG.gordSatP);
                dbAcess.addParam("@pro_in_gord_trans", itemTAG.gordTran == null ? "" : itemTAG.gordTran);
                dbAcess.addParam("@pro_in_gord_trans_perc", itemTAG.gordTranP == null ? "" : itemTAG.gordTranP);
                dbAcess.addParam("@pro_in_fibra_alimentar", itemTAG.fibra == null ? "" : itemTAG.fibra);
                dbAcess.addParam("@pro_in_fibra_alim_perc", itemTAG.fibraP == null ? "" : itemTAG.fibraP);
                dbAcess.addParam("@pro_in_sodio", itemTAG.sodio == null ? "" : itemTAG.sodio);
                dbAcess.addParam("@pro_in_sodio_perc", itemTAG.sodioP == null ? "" : itemTAG.sodioP);
                dbAcess.addParam("@pro_in_dieta_base", itemTAG.dieta == null ? "" : itemTAG.dieta);

                dbAcess.execQueryUpdate(Sql, "tag");
                if (dbAcess.Erros.Count > 0)
                {
                    Erro = dbAcess.Erros;
                    return false;
                }
            }
        }

        return true;
    }
    #endregion

    #region Alerta Ti
    /// <summary>
    /// Reads the IDs of pending ld-integrar-tabelas rows and, when there are more than 500, mails
    /// the ti1 recipient the count together with an HTML checklist. Exactly 500 sends nothing.
    /// Returns false only when the query fails.
    /// </summary>
    public bool AlertaAcumuloRegistros(DbAcessoProgress DbConn, string Banco)
    {
        Erro.Clear();

        DataSet dstTabelas = new DataSet();

        // Only the ID column is fetched, because only the row count is used.
        Sql = "SELECT id FROM pub.[ld-integrar-tabelas] WHERE [Situacao] = 1 order by [ID]";
        dstTabelas = DbConn.ExecSql(Sql, "ems2espe", Banco);
        if (DbConn.Erro.Count > 0)
        {
            Erro.Add("Integração.IntegrarTabelas: " + DbConn.Erro[0].ToString());
            return false;
        }

        if (dstTabelas.Tables.Count == 0)
        {
            Erro.Add("Integrar.IntegrarTabelas: Erro execução SQL");
            return false;
        }
        else
        { 
            if (dstTabelas.Tables[0].Rows.Count > 500)
            {
                string msg = "Registros acumulados na integracao: " + dstTabelas.Tables[0].Rows.Count + 
                    "<br/>" +
                    "<br/><b>O que pode ser verificado:</b>" +
                    "<br/>1 - Se há registros com o campo dados = NULL, neste caso deve ser deletado esse registro da tabela de integracao, usando a seguinte instrucao:" +
                    "<br/>   FOR EACH ld-integrar-tabelas WHERE dados=?:" +
                    "<br/>       DELETE ld-integrar-tabelas.             " +
                    "<br/>2 - Se esta dando lock na tabela, deve-se verificar se esta sendo rodado algum contabilizacao, ou se algum usuário está bloquando a tabela ld-integrar-tabelas." +
                    "<br/>3 - Se esta dando lock na tabela, deve-se verificar o acumulo de sysprogress na base Datasul, podendo parar o servico e derrubando(derrubar todos os sysprogress como um usuario Datasul normal).";
                // The mail goes out on every run for as long as the backlog stays above 500;
                // nothing records that it has already been sent.
                Email.Enviar("nao_responder@empresa.example", ti1, "Acumulo de registros na integracao", msg);
            }
        }

        return true;
    }
    #endregion

    #region stCliente
    /// <summary>
    /// Customer record reused across the IntegClientes loop. CEP is numeric, so leading zeros of
    /// the postal code are not kept.
    /// </summary>
    private struct stCliente
    {
        public string CNPJ;
        public string IE;
        public string Nome;
        public string Endereco;
        public string Bairro;
        public string Cidade;
        public string UF;
        public string Fone;
        public Int32 CEP;
    }
    #endregion

    #region stFornec
    /// <summary>
    /// Supplier record for IntegFornecedor. Tipo 0 fills CPF, 1 fills CGC and IE, and any other
    /// value fills DocEst with the emitente code; the fields not chosen stay null.
    /// </summary>
    private struct stFornec
    {
        public int Tipo;
        public string Fantasia;
        public string Razao;
        public string CGC;
        public string CPF;
        public string IBGE;
        public string Endereco;
        public string Bairro;
        public string IE;
        public string CodAlter;
        public string DocEst;
    }
    #endregion

    #region stProduto
    /// <summary>
    /// Weights are in kilos; DiasValidade is already in days after the conversion in IntegProduto.
    /// </summary>
    private struct stProduto
    {
        public string Codigo;
        public string Descricao;
        /// <summary>
        /// "KG" by default; otherwise the first two characters of the package name, with "CA" sent
        /// as "CX".
        /// </summary>
        public string UN;
        /// <summary>
        /// caixas-pallet from ld-ext-item, sent as QtUM2.
        /// </summary>
        public decimal Fator;
        public decimal Liquido;
        public decimal Bruto;
        public string Barras;
        public string Embalagem;
        public decimal DiasValidade;
    }
    #endregion

    #region stProdutoTAG
    /// <summary>
    /// Product sheet assembled in IntegProdutoSite from the item table and three characteristic
    /// queries. Every text field holds the raw observacao or msg-exp text. Fields ending in P take
    /// the characteristic codes that end in P.
    /// </summary>
    struct stProdutoTAG
    {
        public Int32 ID;
        public string NrPedido;
        public string nome;
        public string abreviacao;
        public string descricao;
        public string codigo;
        public string codInterno;
        public string corCodigo;
        public string classif;
        public string congelam;
        public string pesoEmbInd;
        public string compEmbInd;
        public string larguraEmbInd;
        public string alturaEmbInd;
        public string qtdUnidCx;
        public string pesoMaster;
        public string larguraMaster;
        public string alturaMaster;
        public string compMaster;
        public string pesoEmbMaster;
        public string marca;
        public string dum14;
        public string ean13;
        public string ncm;
        public string palletBase;
        public string palletAl;
        public string nomeCient;
        public string validade;
        public string conserva;
        public string registro;
        public string tempMinima;
        public string tipoEmb;
        /// <summary>
        /// linha and especie hold fm-cod-com and fm-codigo, the ids written by IntegLinhasSite and
        /// IntegFamiliaSite.
        /// </summary>
        public string linha;
        public string especie;
        public string modoCongelam;
        public string tipoPescado;
        public string porcao;
        public string valEner;
        public string valEnerP;
        public string carbo;
        public string carboP;
        public string protei;
        public string proteiP;
        public string gordTot;
        public string gordTotP;
        public string gordSat;
        public string gordSatP;
        public string gordTran;
        public string gordTranP;
        public string fibra;
        public string fibraP;
        public string sodio;
        public string sodioP;
        public string dieta;

    }
    #endregion

    #region stRetornoEmbarque
    /// <summary>
    /// One grouped return line: service order, order, shipment, item and the summed quantity and
    /// weights, all written into ld-retorno-embarque-wms.
    /// </summary>
    struct stRetornoEmbarque
    {
        public int NrOsWms;
        public int NrPedido;
        public int NrEmbarque;
        public string ItCodigo;
        public decimal Qtde;
        public decimal PesoBruto;
        public decimal PesoLiq;
    }
    #endregion

    struct stVarMargemContrib
    {
        public decimal rsBruto;
        public decimal rsDev;
        public decimal volDev;
        public decimal icmsBruto;
        public decimal icmsDev;
        public decimal pisCofinsBruto;
        public decimal pisCofinsDev;
        public decimal descFinBruto;
        public decimal descFinDev;
        public decimal descFinAddBruto;
        public decimal descFinAddDev;
        public decimal crescBruto;
        public decimal crescDev;
        public decimal cpvBruto;
        public decimal cpvDev;
        public decimal bonific;
        public decimal promotores;
        public decimal frete;
        public decimal logistica;
        public decimal comissaoBruta;
        public decimal comissaoDev;
        public decimal royaltyBruto;
        public decimal royaltyDev;
        public decimal dfMatrizBruta;
        public decimal dfMatrizDev;
        public decimal dfRegionalBruta;
        public decimal dfRegionalDev;
        public decimal qtFaturado;
        public decimal dfDev;
    }
}
}
