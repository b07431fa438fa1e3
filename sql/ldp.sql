-- The warehouse tables (ldp_*) that the jobs read and write, in SQL that SQL Server and the
-- stand-in both take. A queue table of the ERP goes to ldp_<tabela>, its fields in camelCase
-- columns; each has its key columns and the columns the jobs read.

CREATE TABLE ldp_estabelec (codEstabel VARCHAR(5));
CREATE TABLE ldp_deposito (codDepos VARCHAR(3));
CREATE TABLE ldp_ld_ext_ped_venda (nrPedido VARCHAR(12));
CREATE TABLE ldp_ld_custogerencial (itCodigo VARCHAR(16), codEstabel VARCHAR(5), dtvalidadeini DATE, custo DECIMAL(18,4));
CREATE TABLE ldp_fam_comerc (fmCodCom VARCHAR(8), descricao VARCHAR(60));
CREATE TABLE ldp_familia (fmCodigo VARCHAR(8), descricao VARCHAR(60));
CREATE TABLE ldp_ge_estoque (geCodigo INT);
CREATE TABLE ldp_localizacao (codEstabel VARCHAR(5), codDepos VARCHAR(3), codLocaliz VARCHAR(20));
CREATE TABLE ldp_natureza (codNatureza VARCHAR(8));
CREATE TABLE ldp_saldo_terc (codEmitente INT, serieDocto VARCHAR(5), nroDocto VARCHAR(16), natOperacao VARCHAR(6), sequencia INT);
CREATE TABLE ldp_it_nota_fisc (codEstabel VARCHAR(5), serie VARCHAR(5), nrNotaFis VARCHAR(16), nrSeqFat INT, itCodigo VARCHAR(16));
CREATE TABLE ldp_conta (ctCodigo VARCHAR(20));
CREATE TABLE ldp_conta_contab (epCodigo VARCHAR(3), contaContabil VARCHAR(20));
CREATE TABLE ldp_sub_conta (scCodigo VARCHAR(20));
CREATE TABLE ldp_embarque (cddEmbarq BIGINT);
CREATE TABLE ldp_item_estab (itCodigo VARCHAR(16), codEstabel VARCHAR(5));
CREATE TABLE ldp_param_estoq (mesFech INT);
CREATE TABLE ldp_movimento (nrMovto INT);
CREATE TABLE ldp_requisicao (nrRequisicao INT);
CREATE TABLE ldp_movto_estoq (nrTrans BIGINT);
CREATE TABLE ldp_orcam_conta (contaContabil VARCHAR(20), exercicio INT, periodo INT);
CREATE TABLE ldp_ordem_compra (numeroOrdem INT);
CREATE TABLE ldp_pedido_compr (numPedido INT);
CREATE TABLE ldp_ord_manut (nrOrdProdu INT);
CREATE TABLE ldp_pr_it_per (itCodigo VARCHAR(16), codEstabel VARCHAR(5), periodo DATE);
CREATE TABLE ldp_processo_imp (nrProcImp VARCHAR(12));
CREATE TABLE ldp_mov_ap (epCodigo VARCHAR(3), codFornec INT, codEsp VARCHAR(3), serie VARCHAR(5), nrDocto VARCHAR(16), parcela VARCHAR(2));
CREATE TABLE ldp_docum_est (serieDocto VARCHAR(5), nroDocto VARCHAR(16), codEmitente INT, natOperacao VARCHAR(6));
CREATE TABLE ldp_item_doc_est (serieDocto VARCHAR(5), nroDocto VARCHAR(16), codEmitente INT, natOperacao VARCHAR(6), sequencia INT);
CREATE TABLE ldp_gr_cli (codGrCli INT);
CREATE TABLE ldp_ld_embarque (cddEmbarq BIGINT);
CREATE TABLE ldp_ld_seq_emb (nrPedcli VARCHAR(12), cddEmbarq BIGINT);
CREATE TABLE ldp_calen_coml (codEstabel VARCHAR(5), [data] DATE);
CREATE TABLE ldp_prazo_compra (numeroOrdem INT, parcela INT);
CREATE TABLE ldp_historico_embarque (cddEmbarq BIGINT, sequencia INT);
CREATE TABLE ldp_ld_veiculo (codVeiculo VARCHAR(10));
CREATE TABLE ldp_ld_perfil_veiculo (codPerfil VARCHAR(10));
CREATE TABLE ldp_tipo_docto (codTipoDocto INT);
CREATE TABLE ldp_ld_categoria_linha (codGrLinha INT, codCatLinha INT);
CREATE TABLE ldp_ld_grupo_valor (codGrupoValor INT);
CREATE TABLE ldp_ld_linha (codGrLinha INT, codCatLinha INT, codLinha INT);
CREATE TABLE ldp_ld_gerente (codGerente INT);
CREATE TABLE ldp_ld_item_prioritario (itCodigo VARCHAR(16));
CREATE TABLE ldp_ld_supervisor (codSupervisor INT);
CREATE TABLE ldp_tab_unidade (un VARCHAR(2));
CREATE TABLE ldp_classif_fisc (classFiscal VARCHAR(10));
CREATE TABLE ldp_ld_dados_gerente_setor (codGerente INT, codSetor INT);
CREATE TABLE ldp_ld_carteira_vendedor (codRep INT, codEmitente INT);
CREATE TABLE ldp_embarque_imp (codEstabel VARCHAR(5), embarque VARCHAR(12));
CREATE TABLE ldp_historico_proc_imp (nrProcImp VARCHAR(12), sequencia INT);
CREATE TABLE ldp_ld_item_materia_prima (itCodigo VARCHAR(16), itCodigoMp VARCHAR(16));
CREATE TABLE ldp_itinerario (codItiner INT);
CREATE TABLE ldp_usuar_mestre (codUsuario VARCHAR(12));
CREATE TABLE ldp_ld_dados_margem_contribuicao (periodo VARCHAR(7), codEstabel VARCHAR(5), itCodigo VARCHAR(16));
CREATE TABLE ldp_ld_dados_positivacao (periodo VARCHAR(7), codRep INT, codEmitente INT);

-- Read by the obsoletos job.
CREATE TABLE ldp_item (itCodigo VARCHAR(16), geCodigo INT, codObsoleto INT);

-- The contribution margin per invoice line (the margem job); both tables have the same columns in
-- the same order.
CREATE TABLE ldp_ld_ext_it_nota_fisc_temp (CodEstabel VARCHAR(5), NrNotaFis VARCHAR(16), Serie VARCHAR(5),
    NrSeqFat INT, ItCodigo VARCHAR(16), DtEmisNota DATETIME, CustoTotal DECIMAL(18,4), Frete DECIMAL(18,4),
    Logistica DECIMAL(18,4), Comissao DECIMAL(18,4), DescFin DECIMAL(18,4), ICMS DECIMAL(18,4), PIS DECIMAL(18,4),
    Cofins DECIMAL(18,4), OutrosImpostos DECIMAL(18,4), DF DECIMAL(18,4), DFMatriz DECIMAL(18,4),
    DFRegional DECIMAL(18,4), Armazenagem DECIMAL(18,4), PercCresc DECIMAL(18,4), PercRoyalty DECIMAL(18,4),
    PercDescAdd DECIMAL(18,4), PrecoTabela DECIMAL(18,4), Lucro DECIMAL(18,4), ROL DECIMAL(18,4), Margem DECIMAL(18,4));
CREATE TABLE ldp_ld_ext_it_nota_fisc (CodEstabel VARCHAR(5), NrNotaFis VARCHAR(16), Serie VARCHAR(5),
    NrSeqFat INT, ItCodigo VARCHAR(16), DtEmisNota DATETIME, CustoTotal DECIMAL(18,4), Frete DECIMAL(18,4),
    Logistica DECIMAL(18,4), Comissao DECIMAL(18,4), DescFin DECIMAL(18,4), ICMS DECIMAL(18,4), PIS DECIMAL(18,4),
    Cofins DECIMAL(18,4), OutrosImpostos DECIMAL(18,4), DF DECIMAL(18,4), DFMatriz DECIMAL(18,4),
    DFRegional DECIMAL(18,4), Armazenagem DECIMAL(18,4), PercCresc DECIMAL(18,4), PercRoyalty DECIMAL(18,4),
    PercDescAdd DECIMAL(18,4), PrecoTabela DECIMAL(18,4), Lucro DECIMAL(18,4), ROL DECIMAL(18,4), Margem DECIMAL(18,4));

-- Purchase documents staged for the ERP (the conector job), and the errors of their transfer,
-- whose columns are in the order IntegrarConector.InsertErroTabela inserts them.
CREATE TABLE ldp_ld_integrar_docum_est (registro INT, serieDocto VARCHAR(5), nroDocto VARCHAR(16), codEmitente INT,
    natOperacao VARCHAR(6), codObserva INT, codEstabel VARCHAR(5), estabFisc VARCHAR(5), contaTransit VARCHAR(20),
    dtEmissao DATE, dtTrans DATE, usuario VARCHAR(12), uf VARCHAR(2), viaTransp INT, modFrete INT, nff VARCHAR(5),
    totPeso DECIMAL(18,4), totDesconto DECIMAL(18,4), valorFrete DECIMAL(18,4), valorSeguro DECIMAL(18,4),
    valorEmbal DECIMAL(18,4), valorOutras DECIMAL(18,4), valorMercad DECIMAL(18,4), dtVencIpi DATE, dtVencIcm DATE,
    totValor DECIMAL(18,4), efetuaCalculo INT, observacao VARCHAR(2000), cotacaoDia DECIMAL(18,8), embarque VARCHAR(12),
    sequencia INT, espDocto INT, recFisico VARCHAR(5), origem VARCHAR(20), paisOrigem VARCHAR(20), ctTransit VARCHAR(20),
    scTransit VARCHAR(20), geraUnidNeg INT, nomeTransp VARCHAR(12), codPlaca1 VARCHAR(10), codPlaca2 VARCHAR(10),
    codPlaca3 VARCHAR(10), codUfPlaca1 VARCHAR(2), codUfPlaca2 VARCHAR(2), codUfPlaca3 VARCHAR(2), char1 VARCHAR(2000));
CREATE TABLE ldp_ld_integrar_item_doc_est (registro INT, itCodigo VARCHAR(16), codRefer VARCHAR(8), numeroOrdem INT,
    parcela INT, encerraPa VARCHAR(5), nrOrdProd INT, codRoteiro VARCHAR(16), opCodigo INT, itemPai VARCHAR(16),
    contaContabil VARCHAR(20), baixaCe VARCHAR(5), etiquetas INT, qtDoForn DECIMAL(18,4), quantidade DECIMAL(18,4),
    precoTotal DECIMAL(18,4), desconto DECIMAL(18,4), vlFreteCons DECIMAL(18,4), despesas DECIMAL(18,4),
    pesoLiquido DECIMAL(18,4), codDepos VARCHAR(3), codLocaliz VARCHAR(20), lote VARCHAR(40), dtValiLote DATE,
    classFiscal VARCHAR(10), aliquotaIpi DECIMAL(18,4), cdTribIpi INT, baseIpi DECIMAL(18,4), valorIpi DECIMAL(18,4),
    aliquotaIss DECIMAL(18,4), cdTribIss INT, baseIss DECIMAL(18,4), valorIss DECIMAL(18,4), aliquotaIcm DECIMAL(18,4),
    cdTribIcm INT, baseIcm DECIMAL(18,4), valorIcm DECIMAL(18,4), baseSubs DECIMAL(18,4), valorSubs DECIMAL(18,4),
    icmComplem DECIMAL(18,4), indIcmRet VARCHAR(5), narrativa VARCHAR(2000), serieComp VARCHAR(5), nroComp VARCHAR(16),
    natComp VARCHAR(6), seqComp INT, dataComp DATE, icmOutras DECIMAL(18,4), ipiOutras DECIMAL(18,4),
    issOutras DECIMAL(18,4), icmNtrib DECIMAL(18,4), ipiNtrib DECIMAL(18,4), issNtrib DECIMAL(18,4),
    valPercRedIpi DECIMAL(18,4), valPercRedIcm DECIMAL(18,4), serieDocto VARCHAR(5), nroDocto VARCHAR(16),
    codEmitente INT, natOperacao VARCHAR(6), sequencia INT);
CREATE TABLE ldp_ld_integrar_dupli_apagar (registro INT, parcela VARCHAR(2), nrDuplic VARCHAR(16), codEsp VARCHAR(3),
    tpDespesa INT, dtVencim DATE, vlAPagar DECIMAL(18,4), vlDesconto DECIMAL(18,4), dtVencDesc DATE, codRetIrf INT,
    serieDocto VARCHAR(5), nroDocto VARCHAR(16), codEmitente INT, natOperacao VARCHAR(6), moCodigo INT,
    vlAPagarMo DECIMAL(18,4));
CREATE TABLE ldp_ld_integrar_dupli_imp (registro INT, codImp INT, codEsp VARCHAR(3), dtVencImp DATE,
    rendTrib DECIMAL(18,4), aliquota VARCHAR(10), vlImposto DECIMAL(18,4), tpCodigo INT, codRetencao INT,
    serieDocto VARCHAR(5), nroDocto VARCHAR(16), codEmitente INT, natOperacao VARCHAR(6), parcela VARCHAR(2));
CREATE TABLE ldp_ld_integrar_b2b_erro (iseq INT, codErro INT, tabela VARCHAR(40), serie VARCHAR(5), nrNota VARCHAR(16));
