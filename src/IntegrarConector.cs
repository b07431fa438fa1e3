/*
 * Copies one document from the staging tables prefixed ldp_ld_integrar_ in the database named by
 * banco into the matching pub tables reached through a DbAcessoProgress, then clears the staged
 * copy. IncluirLdIntegrarDocumEst must run first: it reads one header row and stores its series,
 * number, issuer code and operation nature in four fields, and the other transfer methods select
 * and delete by those fields. Each transfer method selects its staged rows, sends one INSERT per
 * row, and on success deletes the staged rows of its table. On a failure it writes a row to
 * ldp_ld_integrar_b2b_erro through InsertErroTabela. After a failed insert it also calls
 * DeletaRegistroComErro to drop the whole staged document, and then it returns false.
 */
namespace Integrator
{
    public class IntegrarConector
    {
        /* Dba Acesso para o sql */
        private dba.DbAcesso dbAcess = new dba.DbAcesso();
        /* Dataset para retornar os registros */
        private System.Data.DataSet DsRegistro = new System.Data.DataSet();
        private System.Data.DataSet DsDelete = new System.Data.DataSet();
        /* Arraylist para mostrar o erro na executação dos comandos */
        public System.Collections.ArrayList Erros = new System.Collections.ArrayList();
        private Util.Funcoes Funcoes = new Util.Funcoes();
        /// <summary>
        /// Key of the document being moved. IncluirLdIntegrarDocumEst fills it, and every other
        /// transfer method reads it to select and delete staged rows. Until that method finds a
        /// row, the fields hold empty text and 0. When it finds none, they keep the values of the
        /// previous document.
        /// </summary>
        private string serieDoctoI = "";
        private string nroDoctoI = ""; 
        private int codEmitenteI = 0;
        private string natOperacaoI = "";

        /// <summary>
        /// Scratch SQL text. Each use assigns it first, so a value left by one method is never read
        /// by another, including the value DeletaRegistroComErro leaves in sqlDel.
        /// </summary>
        private string sqlExe;
        private string sqlDel;
        private string sqlPro;

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal: d'agua
        /// becomes d''agua. Null comes back as null, and string concatenation turns that into empty
        /// text, so the literal becomes ''.
        /// </summary>
        private static string EscapaAspas(string valor)
        {
            return valor == null ? valor : valor.Replace("'", "''");
        }

        /// <summary>
        /// Decides whether a value can go into the SQL unquoted. Text that parses as a plain
        /// invariant-culture number is returned unchanged: "12.5", "-3" and "1E3" stay as they are.
        /// Anything else is escaped and wrapped in quotes, for example AB becomes 'AB'. Null or
        /// empty text becomes null.
        /// </summary>
        private static string NumeroSql(string texto)
        {
            decimal numero;
            if (string.IsNullOrEmpty(texto))
                return "null";
            // Only a sign, a decimal point and an exponent are allowed, with no thousands
            // separator and no surrounding spaces. So 12.5 passes, while 1 000 or a value padded
            // with spaces fails and is sent quoted. Callers turn a comma into a point first, which
            // makes 12,5 pass as 12.5, but 1.234,5 becomes 1.234.5, fails the parse and goes out
            // quoted.
            if (decimal.TryParse(texto, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out numero))
                return texto;
            return "'" + EscapaAspas(texto) + "'";
        }

        /// <summary>
        /// Picks the next staged document by reading one row of the header staging table and
        /// copying its four key columns into the fields. It returns false after logging when the
        /// select reports an error. Otherwise it returns true, also when the table is empty.
        /// Nothing is written to the target here.
        /// </summary>
        public bool IncluirLdIntegrarDocumEst(string banco, dba.DbAcessoProgress dbaProgress )
        {
            DsRegistro.Clear();

            // With top 1 and no order by, the server decides which staged document is picked.
            sqlExe = "select top 1 * from ldp_ld_integrar_docum_est";

            DsRegistro = dbAcess.execSql(sqlExe, banco);

            // dbAcess collects its failures in Erros, and a non-empty list after execSql is taken
            // as the select having failed.
            if ( dbAcess.Erros.Count > 0 )
            {         
                 // The select failed before the key fields were updated. The error row therefore
                 // carries the previous document's number and series, or empty text on the first
                 // call.
                 InsertErroTabela("ldp_ld_integrar_docum_est", "1", nroDoctoI, serieDoctoI, banco);
                return false;
            }
            else
            {
				// Because of top 1, the loop runs at most once. On zero rows it is skipped, the
				// fields stay as they were, and the method still returns true.
				for (int i = 0; i < DsRegistro.Tables[0].Rows.Count; i++)
                {
                    serieDoctoI = DsRegistro.Tables[0].Rows[i]["serieDocto"].ToString();
                    nroDoctoI = DsRegistro.Tables[0].Rows[i]["nroDocto"].ToString();
                    // Convert.ToInt32 throws FormatException when the column is not whole-number
                    // text, for example the empty text a database null gives. It throws
                    // OverflowException beyond the int range. Neither exception is caught here.
                    codEmitenteI = System.Convert.ToInt32(DsRegistro.Tables[0].Rows[i]["codEmitente"].ToString());
                    natOperacaoI = DsRegistro.Tables[0].Rows[i]["natOperacao"].ToString();
                }

                return true;
            }
        }

        /// <summary>
        /// Moves the staged items of the current document to pub.[ld-integrar-item-doc-est], one
        /// INSERT per row, and deletes the staged items once all have succeeded. On an insert
        /// failure it logs, drops the whole staged document, deletes the items it already sent, and
        /// returns false.
        /// </summary>
        public bool IncluirLdIntegrarItemDocEst(string banco, dba.DbAcessoProgress dbaProgress )
        {
            DsRegistro.Clear();

            // Filters on all four key fields. codEmitente is compared as a number and the other
            // three as quoted text.
            sqlExe = "select * from ldp_ld_integrar_item_doc_est where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";

            DsRegistro = dbAcess.execSql(sqlExe, banco);

            if ( dbAcess.Erros.Count > 0 )
            {
                InsertErroTabela("ldp_ld_integrar_item_doc_est", "1", nroDoctoI, serieDoctoI, banco);
                return false;
            }
            else
            {
                // Row i is inserted only after rows 0 to i-1 have succeeded, and the rollback
                // below relies on that.
                for(int i = 0; i < DsRegistro.Tables[0].Rows.Count; i++)
                { 
                    // The column list and the VALUES list match by position only, so a column
                    // added or moved in one must be added or moved at the same place in the other.
                    // Text goes through EscapaAspas inside quotes, numbers through NumeroSql,
                    // flags through Funcoes.ConvertBool, and dates through Funcoes.convData and
                    // getDataSql inside quotes without escaping. Decimal columns have a comma
                    // turned into a point first: 3,75 is sent as 3.75, and an empty quantity is
                    // sent as null.
                    sqlPro = "INSERT INTO pub.[ld-integrar-item-doc-est] ([registro], [it-codigo], [cod-refer], [numero-ordem]," + 
                    "[parcela], [encerra-pa], [nr-ord-prod], [cod-roteiro], [op-codigo], [item-pai], [conta-contabil]," + 
                    "[baixa-ce], [etiquetas], [qt-do-forn], [quantidade], [preco-total], [desconto], [vl-frete-cons]," + 
                    "[despesas], [peso-liquido], [cod-depos], [cod-localiz], [lote], [dt-vali-lote], [class-fiscal]," + 
                    "[aliquota-ipi], [cd-trib-ipi], [base-ipi], [valor-ipi], [aliquota-iss], [cd-trib-iss], [base-iss]," + 
                    "[valor-iss], [aliquota-icm], [cd-trib-icm], [base-icm], [valor-icm], [base-subs], [valor-subs]," + 
                    "[icm-complem], [ind-icm-ret], [narrativa], [serie-comp], [nro-comp], [nat-comp], [seq-comp]," +
                    "[data-comp], [icm-outras], [ipi-outras], [iss-outras], [icm-ntrib], [ipi-ntrib], [iss-ntrib]," + 
                    "[val-perc-red-ipi], [val-perc-red-icm], [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [sequencia]) VALUES (" + 
                    NumeroSql(DsRegistro.Tables[0].Rows[i]["registro"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["itCodigo"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codRefer"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["numeroOrdem"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["parcela"].ToString()) +
                    ", " + Funcoes.ConvertBool(DsRegistro.Tables[0].Rows[i]["encerraPa"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["nrOrdProd"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codRoteiro"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["opCodigo"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["itemPai"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["contaContabil"].ToString()) +
                    "', " + Funcoes.ConvertBool(DsRegistro.Tables[0].Rows[i]["baixaCe"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["etiquetas"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["qtDoForn"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["quantidade"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["precoTotal"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["desconto"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["vlFreteCons"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["despesas"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["pesoLiquido"].ToString().Replace(",",".")) +
                    " , '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codDepos"].ToString()) + 
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codLocaliz"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["lote"].ToString()) +
                    "', '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtValiLote"])) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["classFiscal"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["aliquotaIpi"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["cdTribIpi"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["baseIpi"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorIpi"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["aliquotaIss"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["cdTribIss"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["baseIss"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorIss"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["aliquotaIcm"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["cdTribIcm"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["baseIcm"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorIcm"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["baseSubs"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorSubs"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["icmComplem"].ToString().Replace(",",".")) +
                    " , " + Funcoes.ConvertBool(DsRegistro.Tables[0].Rows[i]["indIcmRet"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["narrativa"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["serieComp"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nroComp"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["natComp"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["seqComp"].ToString()) +
                    ", '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dataComp"])) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["icmOutras"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["ipiOutras"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["issOutras"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["icmNtrib"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["ipiNtrib"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["issNtrib"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valPercRedIpi"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valPercRedIcm"].ToString().Replace(",",".")) +
                    " , '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["serieDocto"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nroDocto"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codEmitente"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["natOperacao"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["sequencia"].ToString()) + ")";
        
                    // Each item is sent as its own statement. When a later item fails, the items
                    // already inserted are removed again below.
                    dbaProgress.Update(sqlPro, banco, banco);

                    // A non-empty Erro list on dbaProgress after Update is taken as this row's
                    // insert having failed.
                    if(dbaProgress.Erro.Count > 0)
                    {
                        // Logged under the staging table name together with the document's number
                        // and series. InsertErroTabela stores those two in the opposite order,
                        // series first.
                        InsertErroTabela("ldp_ld_integrar_item_doc_est", "1", nroDoctoI, serieDoctoI, banco);
                        // Removes the staged header, items and both dupli tables for this key. The
                        // rows already loaded in DsRegistro are not affected, so the loop below
                        // can still read their sequencia values.
                        DeletaRegistroComErro(nroDoctoI, serieDoctoI, codEmitenteI, natOperacaoI, banco);
                        // The items of this document inserted before the failure are deleted, so
                        // none stays in the ERP without its header; the insert's error is kept.
                        object erroItem = dbaProgress.Erro[0];
                        // Only rows before i were inserted. For example, a failure on the third
                        // item (i = 2) deletes the target rows whose sequencia matches rows 0 and
                        // 1, and the failed row itself is not touched.
                        for (int j = 0; j < i; j++)
                        {
                            // The ? placeholders are positional, so the five parameters are added
                            // in the same order as the conditions in the DELETE text.
                            dbaProgress.addParam("@serieDocto", serieDoctoI);
                            dbaProgress.addParam("@nroDocto", nroDoctoI);
                            dbaProgress.addParam("@codEmitente", codEmitenteI);
                            dbaProgress.addParam("@natOperacao", natOperacaoI);
                            // sequencia is passed as the staged row's own object, not through
                            // NumeroSql. Together with the four key values, it selects the item
                            // inserted in iteration j.
                            dbaProgress.addParam("@sequencia", DsRegistro.Tables[0].Rows[j]["sequencia"]);
                            dbaProgress.Update("DELETE FROM pub.[ld-integrar-item-doc-est] WHERE [serie-docto] = ? AND [nro-docto] = ? "
                                + "AND [cod-emitente] = ? AND [nat-operacao] = ? AND [sequencia] = ?", banco, banco);
                        }
                        // Putting the saved entry back at index 0 makes the insert failure the
                        // first error a caller reads, whatever the deletes above left in the list.
                        dbaProgress.Erro.Insert(0, erroItem);
                        return false;
                    }
                }

                // Reached only when every item was inserted. It clears the staged items of this
                // document so a later select does not find them.
                sqlDel = "delete from ldp_ld_integrar_item_doc_est where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";

                // As with the select, the success of this delete is judged only by dbAcess.Erros.
                DsDelete = dbAcess.execSql(sqlDel, banco);

                // When this check fails, the items are already in the target. Only the error row
                // is written, and false is returned.
                if ( dbAcess.Erros.Count > 0 )
                {
                    InsertErroTabela("ldp_ld_integrar_item_doc_est", "1", nroDoctoI, serieDoctoI, banco);
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Same flow as the item transfer, for ldp_ld_integrar_dupli_apagar into
        /// pub.[ld-integrar-dupli-apagar]: select by key, one INSERT per row, then delete the
        /// staged rows on success, or log, drop the staged document and return false.
        /// </summary>
        public bool IncluirLdIntegrarDupliApagar(string banco, dba.DbAcessoProgress dbaProgress )
        {
            // Empties this class's public Erros list. The failures checked below come from
            // dbAcess.Erros and dbaProgress.Erro.
            Erros.Clear();
            DsRegistro.Clear();

            sqlExe =  "select * from ldp_ld_integrar_dupli_apagar where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";
        
            DsRegistro = dbAcess.execSql(sqlExe, banco);

            if ( dbAcess.Erros.Count > 0 )
            {
                InsertErroTabela("ldp_ld_integrar_dupli_apagar", "1", nroDoctoI, serieDoctoI, banco);
                return false;
            }
            else
            {
                // An empty result skips the loop. The staged delete still runs, removes nothing,
                // and the method returns true.
                for(int i = 0; i < DsRegistro.Tables[0].Rows.Count; i++)
                { 
                    // Columns and values match by position. parcela, nrDuplic and codEsp go as
                    // quoted text, while tpDespesa, codRetIrf and moCodigo go through NumeroSql,
                    // so an empty one becomes null. The dates dtVencim and dtVencDesc are
                    // formatted by Funcoes and quoted. The three amounts have a comma turned into
                    // a point, so 150,00 is sent as 150.00.
                    sqlPro = "INSERT INTO pub.[ld-integrar-dupli-apagar] ([registro], [parcela], [nr-duplic], [cod-esp], [tp-despesa], [dt-vencim], [vl-a-pagar], [vl-desconto], [dt-venc-desc], [cod-ret-irf], [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [mo-codigo], [vl-a-pagar-mo]) VALUES (" +
                    NumeroSql(DsRegistro.Tables[0].Rows[i]["registro"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["parcela"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nrDuplic"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codEsp"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["tpDespesa"].ToString()) +
                    ", '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtVencim"])) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["vlAPagar"].ToString().Replace(",", ".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["vlDesconto"].ToString().Replace(",",".")) +
                    " , '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtVencDesc"])) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codRetIrf"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["serieDocto"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nroDocto"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codEmitente"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["natOperacao"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["moCodigo"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["vlAPagarMo"].ToString().Replace(",",".")) + " )";

                    dbaProgress.Update(sqlPro, banco, banco);

                    // Any entry in dbaProgress.Erro after the Update ends the transfer at this
                    // row.
                    if(dbaProgress.Erro.Count > 0)
                    {
                        InsertErroTabela("ldp_ld_integrar_dupli_apagar", "1", nroDoctoI, serieDoctoI, banco);
                        // Drops every staged table of this document, including the header and the
                        // items, not only dupli_apagar.
                        DeletaRegistroComErro(nroDoctoI, serieDoctoI, codEmitenteI, natOperacaoI, banco);
                        return false;
                    }
                }

                // codEmitenteI is concatenated as an int here, which gives the same text as the
                // ToString used elsewhere.
                sqlDel = "delete from ldp_ld_integrar_dupli_apagar where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";
            
                DsDelete = dbAcess.execSql(sqlDel, banco);

                // Reached after every insert has succeeded, so a failure here only writes the
                // error row and returns false.
                if ( dbAcess.Erros.Count > 0 )
                {
                    InsertErroTabela("ldp_ld_integrar_dupli_apagar", "1", nroDoctoI, serieDoctoI, banco);
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Same flow for ldp_ld_integrar_dupli_imp into pub.[ld-integrar-dupli-imp]: select by key
        /// and insert each row. When all inserts succeed it deletes the staged rows. Otherwise it
        /// logs, drops the staged document and returns false.
        /// </summary>
        public bool IncluirLdIntegrarDupliImp(string banco, dba.DbAcessoProgress dbaProgress )
        {
            Erros.Clear();
            DsRegistro.Clear();

            sqlExe = "select * from ldp_ld_integrar_dupli_imp where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";

            DsRegistro = dbAcess.execSql(sqlExe, banco);

            if ( dbAcess.Erros.Count > 0)
            {
                InsertErroTabela("ldp_ld_integrar_dupli_imp", "1", nroDoctoI, serieDoctoI, banco);
                return false;
            }
            else
            {
                for(int i = 0; i < DsRegistro.Tables[0].Rows.Count; i++)
                {
                    // aliquota and parcela go as quoted text through EscapaAspas, not through
                    // NumeroSql, so they are quoted whatever they hold and never become null.
                    // rendTrib and vlImposto have a comma turned into a point first.
                    sqlPro = "INSERT INTO pub.[ld-integrar-dupli-imp] ([registro], [cod-imp], [cod-esp], [dt-venc-imp], [rend-trib], [aliquota], [vl-imposto], [tp-codigo], [cod-retencao], [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [parcela]) VALUES (" +
                    NumeroSql(DsRegistro.Tables[0].Rows[i]["registro"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codImp"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codEsp"].ToString()) +
                    "', '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtVencImp"])) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["rendTrib"].ToString().Replace(",",".")) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["aliquota"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["vlImposto"].ToString().Replace(",",".")) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["tpCodigo"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codRetencao"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["serieDocto"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nroDocto"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codEmitente"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["natOperacao"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["parcela"].ToString()) +
                    "' )";

                    dbaProgress.Update(sqlPro, banco, banco);

                    // An insert error on any row stops the loop there, and the staged delete below
                    // is skipped.
                    if(dbaProgress.Erro.Count > 0)
                    {
                        InsertErroTabela("ldp_ld_integrar_dupli_imp", "1", nroDoctoI, serieDoctoI, banco);
                        DeletaRegistroComErro(nroDoctoI, serieDoctoI, codEmitenteI, natOperacaoI, banco);
                        return false;
                    }
                }
                // Runs only after the loop has finished without an insert error.
                sqlDel = "delete from ldp_ld_integrar_dupli_imp where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";

                DsDelete = dbAcess.execSql(sqlDel, banco);

                if ( dbAcess.Erros.Count > 0 )
                {
                    InsertErroTabela("ldp_ld_integrar_dupli_imp", "1", nroDoctoI, serieDoctoI, banco);
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Moves the staged header rows matching the key into pub.[ld-integrar-docum-est], then
        /// deletes them from staging. These are the rows IncluirLdIntegrarDocumEst reads, so after
        /// a successful call its top 1 select can no longer return this key.
        /// </summary>
        public bool InsertLdIntegrarDocumEst(string banco, dba.DbAcessoProgress dbaProgress )
        {
            DsRegistro.Clear();

            sqlExe = "select * from ldp_ld_integrar_docum_est where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI) + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI) + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI) + "' ";

            DsRegistro = dbAcess.execSql(sqlExe, banco);

            if ( dbAcess.Erros.Count > 0 )
            {
                InsertErroTabela("ldp_ld_integrar_docum_est", "1", nroDoctoI, serieDoctoI, banco);
                return false;
            }
            else
            {
                for(int i = 0; i < DsRegistro.Tables[0].Rows.Count; i++)
                {
                    // Column and value lists match by position. The four dates dtEmissao, dtTrans,
                    // dtVencIpi and dtVencIcm are formatted by Funcoes and quoted. nff and
                    // recFisico go through ConvertBool. efetuaCalculo, espDocto and geraUnidNeg go
                    // through NumeroSql, so they are sent unquoted only when they hold numeric
                    // text, and as null when empty.
                    sqlPro = "INSERT INTO pub.[ld-integrar-docum-est] ([registro], [serie-docto], [nro-docto], [cod-emitente], [nat-operacao], [cod-observa], [cod-estabel], [estab-fisc], [conta-transit], [dt-emissao], [dt-trans], [usuario], [uf], [via-transp]," +
                    "[mod-frete], [nff], [tot-peso], [tot-desconto], [valor-frete], [valor-seguro], [valor-embal], [valor-outras], [valor-mercad]," +
                    "[dt-venc-ipi], [dt-venc-icm], [tot-valor], [efetua-calculo], [observacao], [cotacao-dia], [embarque], [sequencia], [esp-docto]," +
                    "[rec-fisico], [origem], [pais-origem], [ct-transit], [sc-transit], [gera-unid-neg], [nome-transp], [cod-placa-1], [cod-placa-2]," +
                    "[cod-placa-3], [cod-uf-placa-1], [cod-uf-placa-2], [cod-uf-placa-3], [char-1] ) VALUES (" +
                    NumeroSql(DsRegistro.Tables[0].Rows[i]["registro"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["serieDocto"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nroDocto"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codEmitente"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["natOperacao"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["codObserva"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codEstabel"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["estabFisc"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["contaTransit"].ToString()) +
                    "', '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtEmissao"])) +
                    "', '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtTrans"])) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["usuario"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["uf"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["viaTransp"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["modFrete"].ToString()) +
                    ", " + Funcoes.ConvertBool(DsRegistro.Tables[0].Rows[i]["nff"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["totPeso"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["totDesconto"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorFrete"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorSeguro"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorEmbal"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorOutras"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["valorMercad"].ToString().Replace(",",".")) +
                    " , '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtVencIpi"])) +
                    "', '" + Funcoes.getDataSql(Funcoes.convData(DsRegistro.Tables[0].Rows[i]["dtVencIcm"])) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["totValor"].ToString().Replace(",",".")) +
                    " , " + NumeroSql(DsRegistro.Tables[0].Rows[i]["efetuaCalculo"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["observacao"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["cotacaoDia"].ToString().Replace(",",".")) +
                    " , '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["embarque"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["sequencia"].ToString()) +
                    ", " + NumeroSql(DsRegistro.Tables[0].Rows[i]["espDocto"].ToString()) +
                    ", " + Funcoes.ConvertBool(DsRegistro.Tables[0].Rows[i]["recFisico"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["origem"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["paisOrigem"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["ctTransit"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["scTransit"].ToString()) +
                    "', " + NumeroSql(DsRegistro.Tables[0].Rows[i]["geraUnidNeg"].ToString()) +
                    ", '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["nomeTransp"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codPlaca1"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codPlaca2"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codPlaca3"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codUfPlaca1"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codUfPlaca2"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["codUfPlaca3"].ToString()) +
                    "', '" + EscapaAspas(DsRegistro.Tables[0].Rows[i]["char1"].ToString()) +
                    "' )";

                    dbaProgress.Update(sqlPro, banco, banco);

                    // An error here means the header did not reach the target.
                    if(dbaProgress.Erro.Count > 0)
                    {
                        InsertErroTabela("ldp_ld_integrar_docum_est", "1", nroDoctoI, serieDoctoI, banco);
                        // The staged document is dropped with all its items and dupli rows, not
                        // only the header.
                        DeletaRegistroComErro(nroDoctoI, serieDoctoI, codEmitenteI, natOperacaoI, banco);
                        return false;
                    }
                }
                // Once this delete succeeds, the header no longer sits in staging.
                sqlDel = "delete from ldp_ld_integrar_docum_est where serieDocto = '"
                                                    + EscapaAspas(serieDoctoI)
                                                    + "' and nroDocto = '"
                                                    + EscapaAspas(nroDoctoI)
                                                    + "' and codEmitente = "
                                                    + codEmitenteI.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacaoI)
                                                    + "' ";

                DsDelete = dbAcess.execSql(sqlDel, banco);

                if ( dbAcess.Erros.Count > 0 )
                {
                    InsertErroTabela("ldp_ld_integrar_docum_est", "1", nroDoctoI, serieDoctoI, banco);
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Writes one error row into ldp_ld_integrar_b2b_erro through dbAcess, not through the
        /// target connection. The INSERT has no column list, so its five values follow the table's
        /// column order: iseq unquoted, the constant 9999, then table name, series and number as
        /// quoted text.
        /// </summary>
        public void InsertErroTabela(string tabela, string iseq, string nrNota, string serie, string banco)
        {
            string sql = "";

            // iseq is inserted raw, so it has to be numeric text, such as the 1 that every call in
            // this class passes. nrNota and serie are written series first, the reverse of the
            // parameter order.
            sql = "insert into ldp_ld_integrar_b2b_erro values (" + iseq  + ", 9999,'" + EscapaAspas(tabela) + "','" + EscapaAspas(serie) + "','" + EscapaAspas(nrNota) + "');";
            dbAcess.execQueryUpdate(sql, banco);
        }

        /// <summary>
        /// Removes every staged row for one document key from four staging tables, in this order:
        /// header, items, dupli_imp, dupli_apagar. It touches only staging, not the pub tables. It
        /// does not check dbAcess.Erros between deletes, so a failed delete does not stop the next
        /// one.
        /// </summary>
        public void DeletaRegistroComErro( string nroDocto, string serieDocto, int codEmitente, string natOperacao, string banco )
        {
            // The key values come from the parameters, not from the fields, although every call in
            // this class passes the fields.
            sqlDel = "delete from ldp_ld_integrar_docum_est where serieDocto = '"
                                                    + EscapaAspas(serieDocto) + "' and nroDocto = '"
                                                    + EscapaAspas(nroDocto) + "' and codEmitente = "
                                                    + codEmitente.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacao) + "' ";

            DsDelete = dbAcess.execSql(sqlDel, banco);

            sqlDel = "delete from ldp_ld_integrar_item_doc_est where serieDocto = '"
                                                    + EscapaAspas(serieDocto) + "' and nroDocto = '"
                                                    + EscapaAspas(nroDocto) + "' and codEmitente = "
                                                    + codEmitente.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacao) + "' ";


            DsDelete = dbAcess.execSql(sqlDel, banco);

            sqlDel = "delete from ldp_ld_integrar_dupli_imp where serieDocto = '"
                                                    + EscapaAspas(serieDocto) + "' and nroDocto = '"
                                                    + EscapaAspas(nroDocto) + "' and codEmitente = "
                                                    + codEmitente.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacao) + "' ";


            DsDelete = dbAcess.execSql(sqlDel, banco);

            sqlDel = "delete from ldp_ld_integrar_dupli_apagar where serieDocto = '"
                                                    + EscapaAspas(serieDocto) + "' and nroDocto = '"
                                                    + EscapaAspas(nroDocto) + "' and codEmitente = "
                                                    + codEmitente.ToString()
                                                    + " and natOperacao = '"
                                                    + EscapaAspas(natOperacao) + "' ";

            DsDelete = dbAcess.execSql(sqlDel, banco);
        }
    }
}
