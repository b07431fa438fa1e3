-- Stand-in for the WMS's SQL Server database: the EDI staging tables the program fills, the WMS's
-- own tables, and, after the schema, the stand-in's SQL for each procedure the program EXECs. A
-- procedure checks the staged rows the way the WMS does: a row that fails sets its error column and
-- stays; the rest go into the WMS's own tables and are left for the program to delete.

CREATE TABLE EDIProdutosWMS (CdCliente INTEGER, CdProduto TEXT, DsProduto TEXT, DsCompleta TEXT,
    CdUnidadeMedida TEXT, CdUnidadeMedida2 TEXT, InUnidadeTickets TEXT, QtUM2 REAL, QtPesoLiquido REAL,
    QtPesoBruto REAL, NrCodigoBarras1 TEXT, DsEmbalagemUM1 TEXT, nrPalletsAltura INTEGER, inValidade INTEGER,
    nrDiasValidade REAL, qtTemperaturaMinima REAL, qtTemperaturaMaxima REAL, Erros TEXT);
CREATE TABLE ProdutosWMS (CdProduto TEXT PRIMARY KEY, DsProduto TEXT, DsCompleta TEXT, CdUnidadeMedida TEXT,
    QtUM2 REAL, QtPesoLiquido REAL, QtPesoBruto REAL, NrCodigoBarras1 TEXT, DsEmbalagemUM1 TEXT,
    nrDiasValidade REAL, inAtivo INTEGER);

-- Final customers, keyed by CNPJ.
CREATE TABLE EDIClienteFinal (CdCNPJ TEXT, CdIE TEXT, DsNome TEXT, DsEndereco TEXT, DsBairro TEXT, DsCidade TEXT,
    CdUF TEXT, CdCEP INTEGER, DsTelefone TEXT, DsMsgErro TEXT);
CREATE TABLE ClienteFinal (CdCNPJ TEXT PRIMARY KEY, CdIE TEXT, DsNome TEXT, DsEndereco TEXT, DsBairro TEXT,
    DsCidade TEXT, CdUF TEXT, CdCEP INTEGER, DsTelefone TEXT);

-- Suppliers (the WMS's clients), keyed by the ERP code in CdAlternativo. InTipoPessoa 0 needs a CPF,
-- 1 a CGC, any other a foreign document; Erros holds the WMS's code 1, 2 or 3 for each.
CREATE TABLE EDIClientes (NrRegistro INTEGER PRIMARY KEY, InTipoPessoa INTEGER, CdCGC TEXT, CdCPF TEXT,
    CdFantasia TEXT, DsRazao TEXT, CdIBGE TEXT, CdAlternativo TEXT, CdDocumentoEstrangeiro TEXT, CdIE TEXT,
    DsBairro TEXT, DsEndereco TEXT, Erros TEXT);
CREATE TABLE Clientes (CdAlternativo TEXT PRIMARY KEY, InTipoPessoa INTEGER, CdCGC TEXT, CdCPF TEXT,
    CdFantasia TEXT, DsRazao TEXT, CdIBGE TEXT, CdDocumentoEstrangeiro TEXT, CdIE TEXT, DsBairro TEXT,
    DsEndereco TEXT);

-- Orders and their items; a shipment is programmed once, under its plan number.
CREATE TABLE EDIPedidoWMS (CdPedido TEXT, NrPedido TEXT, CdCnpjCliente TEXT, CdCnpjClienteFinal TEXT,
    CdCnpjFilial TEXT, CdCnpjTransportadora TEXT, DtEmissao DATE, InFracionado INTEGER, NrRecebidoEdi TEXT,
    CdNaturezaFiscal TEXT, QtPedido REAL, VlPedido REAL, QtPesoBruto REAL, QtPesoLiquido REAL,
    DsPlanoCliente INTEGER, InFiscal INTEGER, DsMsgErro TEXT);
CREATE TABLE EDIItemPedidoWMS (CdPedido TEXT, CdItemPedido TEXT, CdProduto TEXT, QtItemPedido REAL, CdUM TEXT,
    VlUnitarioItem REAL, PRIMARY KEY (CdPedido, CdItemPedido));
CREATE TABLE programacaoSaidas (CdPedido TEXT, NrPedido TEXT, CdCnpjClienteFinal TEXT, DtEmissao DATE,
    QtPedido REAL, VlPedido REAL, QtPesoBruto REAL, QtPesoLiquido REAL, dsPlanoCliente INTEGER);
CREATE TABLE itensProgramacaoSaidas (CdPedido TEXT, CdItemPedido TEXT, CdProduto TEXT, QtItemPedido REAL,
    CdUM TEXT, VlUnitarioItem REAL);

-- What the WMS shipped, line by line, for the ERP; ImportadoParaDatasul 0 waits, 1 returned, 2 failed.
CREATE TABLE ediHeaderRetornoDaldeno (CdOrdemServicoWMS INTEGER, NrPedido INTEGER, NrEmbarque INTEGER,
    CdProduto TEXT, QtProduto REAL, QtPesoBruto REAL, QtPesoLiquido REAL, ImportadoParaDatasul INTEGER);

-- procedimento: SPEDIProdutosWMS
UPDATE EDIProdutosWMS SET Erros = 'UNIDADE DE MEDIDA NAO INFORMADA' WHERE IFNULL(CdUnidadeMedida, '') = '';
INSERT OR REPLACE INTO ProdutosWMS (CdProduto, DsProduto, DsCompleta, CdUnidadeMedida, QtUM2, QtPesoLiquido,
    QtPesoBruto, NrCodigoBarras1, DsEmbalagemUM1, nrDiasValidade, inAtivo)
    SELECT CdProduto, DsProduto, DsCompleta, CdUnidadeMedida, QtUM2, QtPesoLiquido, QtPesoBruto,
        NrCodigoBarras1, DsEmbalagemUM1, nrDiasValidade, 1
    FROM EDIProdutosWMS WHERE Erros IS NULL;

-- procedimento: spEDIClienteFinal
UPDATE EDIClienteFinal SET DsMsgErro = 'CNPJ NAO INFORMADO' WHERE IFNULL(CdCNPJ, '') = '';
INSERT OR REPLACE INTO ClienteFinal (CdCNPJ, CdIE, DsNome, DsEndereco, DsBairro, DsCidade, CdUF, CdCEP, DsTelefone)
    SELECT CdCNPJ, CdIE, DsNome, DsEndereco, DsBairro, DsCidade, CdUF, CdCEP, DsTelefone
    FROM EDIClienteFinal WHERE DsMsgErro IS NULL;

-- procedimento: spEDIClientes
UPDATE EDIClientes SET Erros = CASE InTipoPessoa WHEN 0 THEN '1' WHEN 1 THEN '2' ELSE '3' END
    WHERE IFNULL(CASE InTipoPessoa WHEN 0 THEN CdCPF WHEN 1 THEN CdCGC ELSE CdDocumentoEstrangeiro END, '') = '';
INSERT OR REPLACE INTO Clientes (CdAlternativo, InTipoPessoa, CdCGC, CdCPF, CdFantasia, DsRazao, CdIBGE,
    CdDocumentoEstrangeiro, CdIE, DsBairro, DsEndereco)
    SELECT CdAlternativo, InTipoPessoa, CdCGC, CdCPF, CdFantasia, DsRazao, CdIBGE, CdDocumentoEstrangeiro, CdIE,
        DsBairro, DsEndereco
    FROM EDIClientes WHERE Erros IS NULL;

-- procedimento: spEDIPedidoWMS
UPDATE EDIPedidoWMS SET DsMsgErro = 'PEDIDO SEM ITENS'
    WHERE CdPedido NOT IN (SELECT CdPedido FROM EDIItemPedidoWMS);
UPDATE EDIPedidoWMS SET DsMsgErro = 'PRODUTO NAO CADASTRADO'
    WHERE DsMsgErro IS NULL AND CdPedido IN (SELECT CdPedido FROM EDIItemPedidoWMS
        WHERE CdProduto NOT IN (SELECT CdProduto FROM ProdutosWMS WHERE inAtivo = 1));
INSERT INTO programacaoSaidas (CdPedido, NrPedido, CdCnpjClienteFinal, DtEmissao, QtPedido, VlPedido, QtPesoBruto,
    QtPesoLiquido, dsPlanoCliente)
    SELECT CdPedido, NrPedido, CdCnpjClienteFinal, DtEmissao, QtPedido, VlPedido, QtPesoBruto, QtPesoLiquido,
        DsPlanoCliente
    FROM EDIPedidoWMS WHERE DsMsgErro IS NULL;
INSERT INTO itensProgramacaoSaidas (CdPedido, CdItemPedido, CdProduto, QtItemPedido, CdUM, VlUnitarioItem)
    SELECT CdPedido, CdItemPedido, CdProduto, QtItemPedido, CdUM, VlUnitarioItem FROM EDIItemPedidoWMS
    WHERE CdPedido IN (SELECT CdPedido FROM EDIPedidoWMS WHERE DsMsgErro IS NULL);
