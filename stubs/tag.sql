-- Stand-in for the web site's CMS database: species (the ERP's families), lines (commercial families),
-- products and their nutrition facts.
CREATE TABLE cms_produto_especie (id INTEGER PRIMARY KEY, nome TEXT, abreviacao TEXT, descricao TEXT,
    published INTEGER, ordem INTEGER, empresa_id INTEGER, nome_cientifico TEXT);
CREATE TABLE cms_produto_linha (id INTEGER PRIMARY KEY, nome TEXT, tipo TEXT, abreviacao TEXT, published INTEGER,
    ordem INTEGER, empresa_id INTEGER);
CREATE TABLE cms_produto (id INTEGER PRIMARY KEY, nome TEXT, abreviacao TEXT, descricao TEXT, pro_codigo TEXT,
    pro_cod_interno TEXT, cor_codigo TEXT, pro_classifica TEXT, pro_congelamento TEXT, pro_peso_emb_individual TEXT,
    pro_comp_emb_individual TEXT, pro_largura_emb_individual TEXT, pro_altura_emb_individual TEXT,
    pro_qtd_unidade_caixa TEXT, pro_largura_master TEXT, pro_comp_master TEXT, pro_altura_master TEXT,
    pro_peso_emb_master TEXT, mar_codigo TEXT, pro_dum14 TEXT, pro_ean13 TEXT, pro_ncm TEXT, pro_pallet_base TEXT,
    pro_pallet_altura TEXT, pro_nome_cientifico TEXT, pro_registro_sif TEXT, pro_temp_min_exp TEXT,
    pro_tipo_embalagem TEXT, pro_tipo_pescado TEXT, published INTEGER, ordem INTEGER, linha_id INTEGER,
    especie_id INTEGER, empresa_id INTEGER, pro_peso_master TEXT);
CREATE TABLE cms_produto_nutricional (pro_codigo TEXT, pro_in_porcao TEXT, pro_in_val_energetico TEXT,
    pro_in_val_energ_perc TEXT, pro_in_carboidratos TEXT, pro_in_carb_perc TEXT, pro_in_proteinas TEXT,
    pro_in_prot_perc TEXT, pro_in_gord_totais TEXT, pro_in_gord_tot_perc TEXT, pro_in_gord_saturadas TEXT,
    pro_in_gord_sat_perc TEXT, pro_in_gord_trans TEXT, pro_in_gord_trans_perc TEXT, pro_in_fibra_alimentar TEXT,
    pro_in_fibra_alim_perc TEXT, pro_in_sodio TEXT, pro_in_sodio_perc TEXT, pro_in_dieta_base TEXT,
    published INTEGER, empresa_id INTEGER);
