-- Stand-in for the ERP's Progress databases (ems2espe, ems2cad, ems2mov, mov2mult): the tables and
-- columns the program names, in SQLite. Every Progress database of App.config is a file made from
-- this script. Character fields are TEXT, decimals REAL, dates DATE as yyyy-MM-dd; an array field
-- that the code reads with PRO_ELEMENT(x, 1, 1) is a plain column holding its first element.

-- The change queues: dados holds the changed record (ld-integrar-tabelas) or a fixed-width record
-- (ld-integrar-wms). Situacao 1 waits, 2 failed.
CREATE TABLE [ld-integrar-tabelas] (ID INTEGER PRIMARY KEY, tabela TEXT, Situacao INTEGER, Erro TEXT, dados TEXT);
CREATE TABLE [ld-integrar-wms] (ID INTEGER PRIMARY KEY, Tabela TEXT, Situacao INTEGER, Erro TEXT, dados TEXT);

-- Items, customers and suppliers.
CREATE TABLE [item] ([it-codigo] TEXT, narrativa TEXT, [ge-codigo] INTEGER, [cod-obsoleto] INTEGER,
    [preco-base] REAL, [fm-codigo] TEXT, [fm-cod-com] TEXT, [peso-liquido] REAL, [char-2] TEXT,
    [class-fiscal] TEXT);
CREATE TABLE [bc-ext-item] ([it-codigo] TEXT, [it-codigo-ext-1] TEXT);
CREATE TABLE [item-caixa] ([it-codigo] TEXT, [sigla-emb] TEXT, [qt-item] REAL);
CREATE TABLE [embalag] ([sigla-emb] TEXT, embalagem TEXT, [peso-embal] REAL, descricao TEXT);
CREATE TABLE [ld-ext-item] ([it-codigo] TEXT, [caixas-pallet] REAL, [cod-gr-linha] INTEGER,
    [cod-cat-linha] INTEGER, [cod-linha] INTEGER, [perc-royalt] REAL);
-- Progress compares character fields without regard to case; the code's characteristic codes rely on it.
CREATE TABLE [it-carac-tec] ([it-codigo] TEXT, [cd-folha] TEXT, [cd-comp] TEXT COLLATE NOCASE, [vl-result] REAL, observacao TEXT);
CREATE TABLE [it-msg-carac] ([it-codigo] TEXT, [cd-folha] TEXT, [cd-comp] TEXT COLLATE NOCASE, [msg-exp] TEXT);
CREATE TABLE [item-estab] ([it-codigo] TEXT, [cod-estabel] TEXT, [val-unit-mat-m] REAL,
    [val-unit-mob-m] REAL, [val-unit-ggf-m] REAL);
CREATE TABLE [emitente] ([cod-emitente] INTEGER, cgc TEXT, [ins-estadual] TEXT, [nome-emit] TEXT, endereco TEXT,
    bairro TEXT, cidade TEXT, estado TEXT, telefone TEXT, cep TEXT, natureza INTEGER, identific INTEGER, [char-1] TEXT);
CREATE TABLE [ext-emitente] ([cod-emitente] INTEGER, [cod-canal] INTEGER, [cod-regiao] INTEGER,
    [cod-area] INTEGER, [perc-desc] REAL);
CREATE TABLE [ld-perc-desc-cliente] ([cod-emitente] INTEGER, [perc-desc] REAL);

-- Shipments returned from the WMS; it-codigo holds 16 characters at most.
CREATE TABLE [ld-retorno-embarque-wms] ([nr-os-wms] INTEGER, [nr-pedido] INTEGER, [cdd-embarq] INTEGER,
    [it-codigo] TEXT CHECK (length([it-codigo]) <= 16), qtde REAL, [peso-bruto] REAL, [peso-liq] REAL,
    [dt-retorno] DATE);

-- Invoices and what the contribution margin reads beside them.
CREATE TABLE [nota-fiscal] ([cod-estabel] TEXT, [nr-nota-fis] TEXT, serie TEXT, [cod-emitente] INTEGER,
    [cod-rep] INTEGER, [cod-canal-venda] INTEGER, [vl-comis-nota] REAL, [vl-tot-nota] REAL, estado TEXT,
    [nr-praz-med] INTEGER, [no-ab-reppri] TEXT, [nome-ab-reg] TEXT, [cdd-embarq] INTEGER, [dt-emis-nota] DATE,
    [nr-pedcli] TEXT, [char-1] TEXT, [char-2] TEXT);
CREATE TABLE [it-nota-fisc] ([cod-estabel] TEXT, [nr-nota-fis] TEXT, serie TEXT, [nr-seq-fat] INTEGER,
    [it-codigo] TEXT, [dt-emis-nota] DATE, [nat-operacao] TEXT, [nr-pedcli] TEXT, [vl-merc-liq] REAL,
    [qt-faturada] REAL, [nome-ab-cli] TEXT, [nr-seq-ped] INTEGER, [cd-trib-icm] INTEGER, [vl-icms-it] REAL);
CREATE TABLE [sit-nf-eletro] ([cod-estabel] TEXT, [cod-serie] TEXT, [cod-nota-fisc] TEXT, [idi-sit-nf-eletro] INTEGER);
CREATE TABLE [natur-oper] ([nat-operacao] TEXT, [perc-pis] REAL, [per-fin-soc] REAL);
CREATE TABLE [ld-ext-ped-venda] ([nr-pedido] TEXT, [desc-fin] REAL, [desc-fin-add] REAL, custologistica REAL);
CREATE TABLE [ped-item] ([nome-abrev] TEXT, [nr-pedcli] TEXT, [nr-sequencia] INTEGER, [it-codigo] TEXT, [char-2] TEXT);
CREATE TABLE [movto-estoq] ([it-codigo] TEXT, [esp-docto] INTEGER, [dt-trans] DATE, [cod-estabel] TEXT,
    quantidade REAL, [valor-mat-m] REAL, [valor-mob-m] REAL, [valor-ggf-m] REAL);
CREATE TABLE [ld-custogerencial] ([it-codigo] TEXT, [cod-estabel] TEXT, dtvalidadeini DATE, custo REAL);
CREATE TABLE [ld-seq-emb] ([nr-pedcli] TEXT, [cdd-embarq] INTEGER, [vlr-frete-kg] REAL);
CREATE TABLE [ld-ext-nota-fiscal-2] ([nr-nota-fis] TEXT, serie TEXT, logistica TEXT);
CREATE TABLE [repres] ([cod-rep] INTEGER, [nome-abrev] TEXT, [comis-direta] REAL, [char-1] TEXT);
CREATE TABLE [ld-ext-repres] ([nome-abrev] TEXT, [perc-desc-pro] REAL, [perc-fresco] REAL, [perc-granel] REAL);
CREATE TABLE [comissao] ([cod-rep] INTEGER, [nome-ab-reg] TEXT, [cod-canal-venda] INTEGER, [perc-comis] REAL);
CREATE TABLE [ld-comissao-rep-linha] ([cod-rep] INTEGER, [cod-gr-linha] INTEGER, [cod-cat-linha] INTEGER,
    [cod-linha] INTEGER, [perc-comissao] REAL);
CREATE TABLE [ld-ext-item-uni-estab] ([it-codigo] TEXT, [cod-estabel] TEXT, percicmspresumido REAL,
    percicmspresumidointer REAL);
CREATE TABLE [ld-ext-empresa] ([outros-impostos] REAL);
CREATE TABLE [ld-despesa-armazenagem] ([cod-estabel] TEXT, [dt-ini-validade] DATE, vlarmazenagem REAL);
CREATE TABLE [ld-df-excecao] ([fm-codigo] TEXT, [dt-ini-validade] DATE, [dt-fim-validade] DATE, df REAL);
CREATE TABLE [ld-df-item] ([cod-canal] INTEGER, [cod-regiao] INTEGER, [cod-area] INTEGER, [it-codigo] TEXT,
    [dt-ini-val] DATE, df REAL, [df-regional] REAL);
CREATE TABLE [ld-despesa-fixa] ([cod-canal] INTEGER, [cod-regiao] INTEGER, [dt-ini-validade] DATE,
    [df-matriz] REAL, [df-regional] REAL);

-- Purchase documents received from the connector, with the ERP's unique keys.
CREATE TABLE [ld-integrar-docum-est] (
    [registro], [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [cod-observa],
    [cod-estabel], [estab-fisc], [conta-transit], [dt-emissao], [dt-trans], [usuario], [uf],
    [via-transp], [mod-frete], [nff], [tot-peso], [tot-desconto], [valor-frete], [valor-seguro],
    [valor-embal], [valor-outras], [valor-mercad], [dt-venc-ipi], [dt-venc-icm], [tot-valor],
    [efetua-calculo], [observacao], [cotacao-dia], [embarque], [sequencia], [esp-docto], [rec-fisico],
    [origem], [pais-origem], [ct-transit], [sc-transit], [gera-unid-neg], [nome-transp], [cod-placa-1],
    [cod-placa-2], [cod-placa-3], [cod-uf-placa-1], [cod-uf-placa-2], [cod-uf-placa-3], [char-1]);
CREATE TABLE [ld-integrar-dupli-apagar] (
    [registro], [parcela], [nr-duplic], [cod-esp], [tp-despesa], [dt-vencim], [vl-a-pagar],
    [vl-desconto], [dt-venc-desc], [cod-ret-irf], [serie-docto], [nro-docto], [cod-emitente],
    [nat-operacao], [mo-codigo], [vl-a-pagar-mo]);
CREATE TABLE [ld-integrar-dupli-imp] (
    [registro], [cod-imp], [cod-esp], [dt-venc-imp], [rend-trib], [aliquota], [vl-imposto], [tp-codigo],
    [cod-retencao], [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [parcela]);
CREATE TABLE [ld-integrar-item-doc-est] (
    [registro], [it-codigo], [cod-refer], [numero-ordem], [parcela], [encerra-pa], [nr-ord-prod],
    [cod-roteiro], [op-codigo], [item-pai], [conta-contabil], [baixa-ce], [etiquetas], [qt-do-forn],
    [quantidade], [preco-total], [desconto], [vl-frete-cons], [despesas], [peso-liquido], [cod-depos],
    [cod-localiz], [lote], [dt-vali-lote], [class-fiscal], [aliquota-ipi], [cd-trib-ipi], [base-ipi],
    [valor-ipi], [aliquota-iss], [cd-trib-iss], [base-iss], [valor-iss], [aliquota-icm], [cd-trib-icm],
    [base-icm], [valor-icm], [base-subs], [valor-subs], [icm-complem], [ind-icm-ret], [narrativa],
    [serie-comp], [nro-comp], [nat-comp], [seq-comp], [data-comp], [icm-outras], [ipi-outras],
    [iss-outras], [icm-ntrib], [ipi-ntrib], [iss-ntrib], [val-perc-red-ipi], [val-perc-red-icm],
    [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [sequencia]);
CREATE UNIQUE INDEX [ld-integrar-docum-est-chave] ON [ld-integrar-docum-est] ([serie-docto], [nro-docto],
    [cod-emitente], [nat-operacao]);
CREATE UNIQUE INDEX [ld-integrar-item-doc-est-chave] ON [ld-integrar-item-doc-est] ([serie-docto], [nro-docto],
    [cod-emitente], [nat-operacao], [sequencia]);
