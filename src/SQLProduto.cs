/*
 * Builds Oracle SQL text for product and price lookups, a full product load and a reload of one
 * product, each scoped to the branch code passed as codFilial. Each base builder fills its query
 * with string.Format, putting the branch code between quote marks after EscapeLiteral doubles any
 * embedded quote. The methods that also take a product or auxiliary code reuse a base query and
 * add one AND condition quoted by Literal. ObterSQL_PRODUTO_BASICO is the exception: it formats
 * its code straight into its own query. Conditions are appended to the end of the text for the
 * price and product queries, but ObterSQL_ALTERACAO_PRODUTO must insert its condition before the
 * ORDER BY of the load query. The class has no fields, so calls can come in any order.
 */
using System;
using System.Linq;

namespace BrateVel
{
    /// <summary>
    /// Holds only static methods and no fields; every method returns a fresh string and none of
    /// them opens a connection or runs the text itself.
    /// </summary>
    public class SQLProduto
    {
        /// <summary>
        /// Narrows the branch price query to rows whose unaliased PCEMBALAGEM row matches the given
        /// code in either CODAUXILIAR or CODPROD, so one input serves both kinds of code; a product
        /// code can return several package rows.
        /// </summary>
        public static string ObterSQL_PRECO_AUX(string codFilial, string codProdOuAuxiliar)
        {
            // The condition is wrapped in outer parentheses so its OR stays one term when joined
            // to the base query's chain of ANDs, and the code goes in as a quoted string literal
            // made by Literal.
            var strCondition = string.Format(" AND ((PCEMBALAGEM.CODAUXILIAR = {1}) OR (PCEMBALAGEM.CODPROD = {1}))", codFilial, Literal(codProdOuAuxiliar));

            // Plain concatenation works because the base text ends with the closing parentheses of
            // the last WHERE subquery, so the added AND extends the outer WHERE; the leading space
            // keeps it apart from those parentheses. Adding any clause after that WHERE in the
            // base query, such as ORDER BY, would break this.
            return ObterSQL_PRECO_AUX(codFilial) + strCondition;
        }

        /// <summary>
        /// Returns one row per package of the branch, paired through alias M with the package of
        /// the same product that has the largest QTUNIT, ties going to the highest CODAUXILIAR;
        /// every CX-suffixed column comes from M. A product is kept only when its PCPRODFILIAL row
        /// for the branch has FORALINHA 'N' and REVENDA 'S', and M must have EXCLUIDO 'N'.
        /// </summary>
        public static string ObterSQL_PRECO_AUX(string codFilial)
        {
            // PVENDA and PVENDAATAC pass the same arguments to BUSCAPRECOS and only ask
            // COLUNA_PRECO for a different column name. The region argument is the branch's
            // NUMREGIAOPADRAOVAREJO parameter value, else PCFILIAL.NUMREGIAOPADRAO, else
            // PCCONSUM.NUMREGIAOPADRAO; as a scalar subquery it must yield at most one row or
            // Oracle raises an error. Both quantity columns read package rows when
            // FIL_PRECOPOREMBALAGEM is 'S' for the branch and PCPRODFILIAL otherwise, with null
            // turned to 0. TBLPRECOMAIOR is inner-joined on M's code, so PVENDACX and PVENDAATACCX
            // price the largest package, truncated to two decimals.
            var SQL = string.Format(@"SELECT PCEMBALAGEM.CODAUXILIAR,
                                         PCEMBALAGEM.CODFILIAL,
                                        M.CODAUXILIAR CODAUXILIARCX,
                                        COLUNA_PRECO(BUSCAPRECOS(PCEMBALAGEM.CODFILIAL,
                                                                (SELECT NVL(PCPARAMFILIAL.VALOR,
                                                                            NVL(PCFILIAL.NUMREGIAOPADRAO,
                                                                                PCCONSUM.NUMREGIAOPADRAO)) NUMREGIAO
                                                                    FROM PCPARAMFILIAL,
                                                                        PCFILIAL,
                                                                        PCCONSUM
                                                                    WHERE PCPARAMFILIAL.CODFILIAL =
                                                                        PCFILIAL.CODIGO
                                                                    AND PCPARAMFILIAL.NOME LIKE
                                                                        'NUMREGIAOPADRAOVAREJO'
                                                                    AND PCPARAMFILIAL.CODFILIAL =
                                                                        PCEMBALAGEM.CODFILIAL),
                                                                pcembalagem.codauxiliar,
                                                                TRUNC(SYSDATE)),
                                                    'PVENDA') PVENDA,
                                        TRUNC(PCEMBALAGEM.PTABELA, 2) PTABELA,
                                        COLUNA_PRECO(BUSCAPRECOS(PCEMBALAGEM.CODFILIAL,
                                                                (SELECT NVL(PCPARAMFILIAL.VALOR,
                                                                            NVL(PCFILIAL.NUMREGIAOPADRAO,
                                                                                PCCONSUM.NUMREGIAOPADRAO)) NUMREGIAO
                                                                    FROM PCPARAMFILIAL,
                                                                        PCFILIAL,
                                                                        PCCONSUM
                                                                    WHERE PCPARAMFILIAL.CODFILIAL =
                                                                        PCFILIAL.CODIGO
                                                                    AND PCPARAMFILIAL.NOME LIKE
                                                                        'NUMREGIAOPADRAOVAREJO'
                                                                    AND PCPARAMFILIAL.CODFILIAL =
                                                                        PCEMBALAGEM.CODFILIAL),
                                                                pcembalagem.codauxiliar,
                                                                TRUNC(SYSDATE)),
                                                    'PVENDAATAC') PVENDAATAC,
                                        CASE WHEN paramfilial.obtercomovarchar2('FIL_PRECOPOREMBALAGEM', PCEMBALAGEM.CODFILIAL) = 'S' THEN
                                            nvl(pcembalagem.qtminimaatacado, 0)
                                        ELSE
                                            nvl(pr.qtminimaatacado, 0)
                                        END qtminimaatacado,
                                        nvl(M.EMBALAGEM, pcembalagem.embalagem) EMBALAGEMCX,
                                        CASE WHEN paramfilial.obtercomovarchar2('FIL_PRECOPOREMBALAGEM', PCEMBALAGEM.CODFILIAL) = 'S' THEN
                                            nvl(M.qtminimaatacado, 0)
                                        ELSE
                                            nvl(pr.qtminimaatacado, 0)
                                        END  QTMINATACCX,
                                        TRUNC(COLUNA_PRECO(TBLPRECOMAIOR.PRECO, 'PVENDA'), 2) PVENDACX,
                                        TRUNC(COLUNA_PRECO(TBLPRECOMAIOR.PRECO, 'PVENDAATAC'), 2) PVENDAATACCX,
                                        M.QTUNIT QTUNITCX
                                    from pcembalagem,
                                        pcprodfilial pr,
                                        pcembalagem m,
                                        (SELECT PCEMBALAGEM.CODAUXILIAR,
                                                PCEMBALAGEM.CODFILIAL,
                                                PCEMBALAGEM.DTOFERTAINI,
                                                BUSCAPRECOS(PCEMBALAGEM.CODFILIAL,
                                                            (SELECT NVL(PCPARAMFILIAL.VALOR,
                                                                            NVL(PCFILIAL.NUMREGIAOPADRAO,
                                                                                PCCONSUM.NUMREGIAOPADRAO)) NUMREGIAO
                                                                    FROM PCPARAMFILIAL,
                                                                        PCFILIAL,
                                                                        PCCONSUM
                                                                    WHERE PCPARAMFILIAL.CODFILIAL =
                                                                        PCFILIAL.CODIGO
                                                                    AND PCPARAMFILIAL.NOME LIKE
                                                                        'NUMREGIAOPADRAOVAREJO'
                                                                    AND PCPARAMFILIAL.CODFILIAL =
                                                                        PCEMBALAGEM.CODFILIAL),
                                                            PCEMBALAGEM.CODAUXILIAR,
                                                            TRUNC(SYSDATE)) PRECO,
                                                PCEMBALAGEM.CODPROD
                                            FROM PCEMBALAGEM
                                            WHERE 1 = 1
                                            AND CODFILIAL = '{0}') TBLPRECOMAIOR
                                    where M.CODPROD = PCEMBALAGEM.CODPROD
                                    AND M.CODFILIAL = TBLPRECOMAIOR.CODFILIAL
                                    AND M.CODAUXILIAR = TBLPRECOMAIOR.CODAUXILIAR
                                    AND M.CODPROD = TBLPRECOMAIOR.CODPROD
                                    AND M.CODFILIAL = '{0}'
                                    AND PCEMBALAGEM.CODFILIAL = '{0}'
                                    AND PR.CODFILIAL = '{0}'
                                    AND PR.FORALINHA = 'N'
                                    AND PR.REVENDA = 'S'
                                    AND M.EXCLUIDO = 'N'
                                    AND PR.CODPROD = PCEMBALAGEM.CODPROD
                                    AND M.CODAUXILIAR =
                                        (select max(codauxiliar)
                                            from pcembalagem e
                                            where e.codprod = pcembalagem.codprod
                                            and e.codfilial = pcembalagem.codfilial
                                            and e.qtunit =
                                                (select MAX(X.QTUNIT)
                                                    from PCEMBALAGEM X
                                                    where X.CODPROD = M.CODPROD
                                                    and X.CODFILIAL = PCEMBALAGEM.CODFILIAL))", EscapeLiteral(codFilial));

            // Any brace added to the SQL above must be doubled, because string.Format reads single
            // braces as placeholders and throws FormatException on a stray one; every {0} receives
            // the same escaped branch code.
            return SQL;
        }

        /// <summary>
        /// Narrows the product query to one code that may be a product code or a package's
        /// auxiliary code: a product code matches every package of that product in the branch, an
        /// auxiliary code only its own row.
        /// </summary>
        public static string ObterSQL_PRODUTO(string codFilial, string codProdOuAuxiliar)
        {
            // The whole OR is parenthesised so it joins the base WHERE as a single AND term;
            // Literal turns 12'3 into '12''3', so the quote cannot end the string early.
            var strCondition = string.Format(" AND ((PCEMBALAGEM.CODPROD = {0} or PCEMBALAGEM.CODAUXILIAR = {0}))", Literal(codProdOuAuxiliar));

            // Appending is enough for the same reason as in the price query: the base text ends
            // inside the outer WHERE, right after the closing parentheses of the M subquery.
            return ObterSQL_PRODUTO(codFilial) + strCondition;
        }

        /// <summary>
        /// Narrows the product query to package rows by auxiliary code only, so a product code
        /// given here matches nothing unless it also equals some CODAUXILIAR.
        /// </summary>
        public static string ObterSQL_PRODUTO_CODAUXILIAR(string codFilial, string codAuxiliar)
        {
            // A null code becomes '' through Literal, which Oracle treats as NULL, so the equality
            // then matches no row and the query returns nothing.
            var strCondition = string.Format(" AND ((PCEMBALAGEM.CODAUXILIAR = {0}))", Literal(codAuxiliar));

            // Reuses the branch-wide product query rather than the price query, so the result also
            // carries the ESTOQUE, FORNECEDOR, IMPOSTOPF, IMPOSTOPJ and SITUACAO columns.
            return ObterSQL_PRODUTO(codFilial) + strCondition;
        }

        /// <summary>
        /// Returns, for each package of the branch, descriptive fields, prices, stock figures in
        /// package units, CODFORNEC and FORNECEDOR, and NCM percentages. M is again the same
        /// product's package with the largest QTUNIT, and DISTINCT removes repeated rows the joins
        /// can produce. The innermost MAX(QTUNIT) subquery also tests the outer
        /// PCEMBALAGEM.DTINATIVO. As a result, a package row with DTINATIVO set gets a NULL
        /// maximum, finds no M and drops out.
        /// </summary>
        public static string ObterSQL_PRODUTO(string codFilial)
        {
            // QTUNIT is forced to 1 when null or 0, and the same DECODE guards every stock
            // division. With QTESTGER 120, QTFRENTELOJA 30, QTBLOQUEADA 10, QTRESERV 5 and QTUNIT
            // 12, the results are ESTOQUEDEPOSITO (120-30)/12 = 7.5, ESTOQUELOJA 2.5, ESTOQUE 10
            // and ESTOQUEDISPONIVEL (120-15)/12 = 8.75. GREATEST first lifts a negative QTESTGER
            // to 0. SITUACAO chains the CASE texts, e.g. 'Ativo, Proibida a Venda'. regexp_replace
            // removes each punctuation mark with the spaces before it, so 'ABC , LTDA.' becomes
            // 'ABC LTDA'.
            var SQL = string.Format(@"SELECT DISTINCT PCEMBALAGEM.CODAUXILIAR,
                                       PCEMBALAGEM.CODPROD,
                                       PCEMBALAGEM.CODFILIAL,
                                       NVL(PCEMBALAGEM.DESCRICAOECF, PCPRODUT.DESCRICAO) PRODUTO,
                                       PCEMBALAGEM.UNIDADE,
                                       PCEMBALAGEM.UNMEDIDA,
                                       PCEMBALAGEM.EMBALAGEM,
                                       DECODE(NVL(PCEMBALAGEM.QTUNIT, 0), 0, 1, PCEMBALAGEM.QTUNIT) QTUNIT,
                                       M.CODAUXILIAR CODAUXILIARCX,
                                       TBLPRECOMAIOR.DTOFERTAINI ||
                                       DECODE(TBLPRECOMAIOR.DTOFERTAINI, NULL, '', ' à ') ||
                                       TBLPRECOMAIOR.DTOFERTAFIM PERIODOOFERTA,
                                       COLUNA_PRECO(BUSCAPRECOS(PCEMBALAGEM.CODFILIAL,
                                                                (SELECT NVL(PCPARAMFILIAL.VALOR,
                                                                            NVL(PCFILIAL.NUMREGIAOPADRAO,
                                                                                PCCONSUM.NUMREGIAOPADRAO)) NUMREGIAO
                                                                   FROM PCPARAMFILIAL, PCFILIAL, PCCONSUM
                                                                  WHERE PCPARAMFILIAL.CODFILIAL =
                                                                        PCFILIAL.CODIGO
                                                                    AND PCPARAMFILIAL.NOME LIKE
                                                                        'NUMREGIAOPADRAOVAREJO'
                                                                    AND PCPARAMFILIAL.CODFILIAL =
                                                                        PCEMBALAGEM.CODFILIAL),
                                                                PCEMBALAGEM.CODAUXILIAR,
                                                                TRUNC(SYSDATE)),
                                                    'PVENDA') PVENDA,
                                       TRUNC(PCEMBALAGEM.PTABELA, 2) PTABELA,
                                       COLUNA_PRECO(BUSCAPRECOS(PCEMBALAGEM.CODFILIAL,
                                                                (SELECT NVL(PCPARAMFILIAL.VALOR,
                                                                            NVL(PCFILIAL.NUMREGIAOPADRAO,
                                                                                PCCONSUM.NUMREGIAOPADRAO)) NUMREGIAO
                                                                   FROM PCPARAMFILIAL, PCFILIAL, PCCONSUM
                                                                  WHERE PCPARAMFILIAL.CODFILIAL =
                                                                        PCFILIAL.CODIGO
                                                                    AND PCPARAMFILIAL.NOME LIKE
                                                                        'NUMREGIAOPADRAOVAREJO'
                                                                    AND PCPARAMFILIAL.CODFILIAL =
                                                                        PCEMBALAGEM.CODFILIAL),
                                                                PCEMBALAGEM.CODAUXILIAR,
                                                                TRUNC(SYSDATE)),
                                                    'PVENDAATAC') PVENDAATAC,
                                       CASE WHEN paramfilial.obtercomovarchar2('FIL_PRECOPOREMBALAGEM', PCEMBALAGEM.CODFILIAL) = 'S' THEN
                                            nvl(pcembalagem.qtminimaatacado, 0)
                                        ELSE
                                            nvl(PCPRODFILIAL.qtminimaatacado, 0)
                                        END qtminimaatacado,
                                        nvl(M.EMBALAGEM, pcembalagem.embalagem) EMBALAGEMCX,
                                        CASE WHEN paramfilial.obtercomovarchar2('FIL_PRECOPOREMBALAGEM', PCEMBALAGEM.CODFILIAL) = 'S' THEN
                                            nvl(M.qtminimaatacado, 0)
                                        ELSE
                                            nvl(PCPRODFILIAL.qtminimaatacado, 0)
                                        END  QTMINATACCX,                                       
                                       M.UNIDADE UNIDADECX,                                       
                                      COLUNA_PRECO(BUSCAPRECOS(M.CODFILIAL,
                                                                (SELECT NVL(PCPARAMFILIAL.VALOR,
                                                                            NVL(PCFILIAL.NUMREGIAOPADRAO,
                                                                                PCCONSUM.NUMREGIAOPADRAO)) NUMREGIAO
                                                                   FROM PCPARAMFILIAL, PCFILIAL, PCCONSUM
                                                                  WHERE PCPARAMFILIAL.CODFILIAL =
                                                                        PCFILIAL.CODIGO
                                                                    AND PCPARAMFILIAL.NOME LIKE
                                                                        'NUMREGIAOPADRAOVAREJO'
                                                                    AND PCPARAMFILIAL.CODFILIAL =
                                                                        M.CODFILIAL),
                                                                M.CODAUXILIAR,
                                                                TRUNC(SYSDATE)),
                                                    'PVENDA') PVENDACX,
                                       TRUNC(COLUNA_PRECO(TBLPRECOMAIOR.PRECO, 'PVENDAATAC'), 2) PVENDAATACCX,
                                       M.QTUNIT QTUNITCX,
                                       NVL(PCEMBALAGEM.QTMAXGONDOLA, 0) QTMAXGONDOLA,
                                       NVL(PCEMBALAGEM.QTMINGONDOLA, 0) QTMINGONDOLA,
                                       NVL(PCEMBALAGEM.FATORCONVERSAO, 0) FATORCONVERSAO,
                                       (CASE
                                         WHEN PCEMBALAGEM.DTINATIVO IS NULL THEN
                                          'Ativo'
                                         ELSE
                                          'Inativo'
                                       END) || (CASE
                                         WHEN PCPRODUT.OBS = 'PV' THEN
                                          ', Proibida a Venda'
                                         ELSE
                                          ''
                                       END
       
                                       ) || (CASE
                                         WHEN PCPRODUT.OBS2 = 'FL' THEN
                                          ', Fora de Linha'
                                         ELSE
                                          ''
                                       END) SITUACAO,
                                       ROUND((GREATEST(NVL(PCEST.QTESTGER, 0), 0) -
                                             NVL(PCEST.QTFRENTELOJA, 0)) /
                                             DECODE(NVL(PCEMBALAGEM.QTUNIT, 0), 0, 1, PCEMBALAGEM.QTUNIT),
                                             2) ESTOQUEDEPOSITO,
                                       ROUND(NVL(PCEST.QTFRENTELOJA, 0) /
                                             DECODE(NVL(PCEMBALAGEM.QTUNIT, 0), 0, 1, PCEMBALAGEM.QTUNIT),
                                             2) ESTOQUELOJA,
                                       ROUND(GREATEST(PCEST.QTESTGER, 0) /
                                             DECODE(NVL(PCEMBALAGEM.QTUNIT, 0), 0, 1, PCEMBALAGEM.QTUNIT),
                                             2) ESTOQUE,
                                       ROUND((GREATEST(NVL(PCEST.QTESTGER, 0), 0) -
                                             (PCEST.QTBLOQUEADA + PCEST.QTRESERV)) /
                                             DECODE(NVL(PCEMBALAGEM.QTUNIT, 0), 0, 1, PCEMBALAGEM.QTUNIT),
                                             2) ESTOQUEDISPONIVEL,
                                       PCFORNEC.CODFORNEC,
                                       regexp_replace(PCFORNEC.FORNECEDOR, '( *[[:punct:]])', '') FORNECEDOR,
                                       NVL(NCM.percentfisica,0)   IMPOSTOPF,  
                                       NVL(NCM.percentjuridica,0) IMPOSTOPJ,
                                       PCPRODUT.CODFAB
                                  FROM PCEMBALAGEM,
                                       PCEST,
                                       PCEMBALAGEM M,
                                       PCPRODUT,
                                       PCFORNEC,
                                       PCPRODFILIAL,
                                       (SELECT PCEMBALAGEM.CODAUXILIAR,
                                               PCEMBALAGEM.CODFILIAL,
                                               PCEMBALAGEM.DTOFERTAINI,
                                               PCEMBALAGEM.dtofertafim,
                                               BUSCAPRECOS(PCEMBALAGEM.CODFILIAL,
                                                           0,
                                                           PCEMBALAGEM.CODAUXILIAR,
                                                           TRUNC(SYSDATE)) PRECO,
                                               PCEMBALAGEM.CODPROD
                                          FROM PCEMBALAGEM
                                         WHERE trunc(sysdate) between PCEMBALAGEM.DTOFERTAINI and
                                               PCEMBALAGEM.dtofertafim) TBLPRECOMAIOR
                                           , (SELECT CODFILIAL, CODNCM, percentfisica, percentjuridica, PERCFISICAESTNAC, PERCFISICAMUNICNAC               
                                                , PERCENTFISICAIMPORTADO, PERCFISICAESTIMP, PERCFISICAMUNICIMP, PERCJURIDICESTNAC, PERCJURIDICMUNICNAC  
                                                , PERCENTJURIDICAIMPORTADO, PERCJURIDICESTIMP, PERCJURIDICMUNICIMP                                      
                                             FROM PCTRIBNCMFILIAL A                                                                                     
                                            WHERE CODFILIAL = (SELECT MIN(CODFILIAL)                                                                    
                                                                 FROM PCTRIBNCMFILIAL AA                                                                
                                                                WHERE CODNCM = A.CODNCM                                                                 
                                                                  AND CODFILIAL IN ('{0}', '99'))) NCM 

                                 WHERE M.CODPROD = PCEMBALAGEM.CODPROD
                                   AND PCPRODUT.codncmex = NCM.codncm(+)
                                   AND M.CODFILIAL = TBLPRECOMAIOR.CODFILIAL(+)
                                   AND M.CODAUXILIAR = TBLPRECOMAIOR.CODAUXILIAR(+)
                                   AND M.CODPROD = TBLPRECOMAIOR.CODPROD(+)
                                   AND M.CODPROD = PCPRODUT.CODPROD
                                   AND PCEMBALAGEM.CODFILIAL = '{0}'
                                   AND PCEST.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                   AND PCEST.CODPROD = PCEMBALAGEM.CODPROD
                                   AND PCFORNEC.CODFORNEC = PCPRODUT.CODFORNEC
                                   AND PCPRODUT.CODPROD = PCPRODFILIAL.CODPROD
                                   AND PCPRODFILIAL.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                   AND M.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                   AND M.CODAUXILIAR =
                                       (SELECT MAX(CODAUXILIAR)
                                          FROM PCEMBALAGEM E
                                         WHERE E.CODPROD = PCEMBALAGEM.CODPROD
                                           AND E.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                           AND E.QTUNIT = (SELECT MAX(X.QTUNIT)
                                                             FROM PCEMBALAGEM X
                                                            WHERE X.CODPROD = M.CODPROD
                                                              AND X.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                                              and PCEMBALAGEM.DTINATIVO IS NULL))", EscapeLiteral(codFilial));

            // TBLPRECOMAIOR is outer-joined to M and holds only rows whose offer window covers
            // today, so PERIODOOFERTA shows M's offer dates joined by ' à ' and is NULL without a
            // current offer, as is PVENDAATACCX. PVENDACX instead calls BUSCAPRECOS on M directly.
            // For each CODNCM, the NCM view keeps the rows whose CODFILIAL is the smaller of the
            // branch code and '99' among those present. With branch '01' and both present, the
            // '01' rows win. The outer join plus NVL gives IMPOSTOPF and IMPOSTOPJ 0 when no row
            // matches.
            return SQL;
        }

        /// <summary>
        /// Builds the full load of active packages for one branch, sorted by product then auxiliary
        /// code. Unlike ObterSQL_PRODUTO it has no M join, reads its price from PCEMBALAGEM.PVENDA
        /// or a current programmed offer, and adds codlocalarmazenagem and DTEMISSAOETIQ. Products
        /// with DTEXCLUSAO set and packages with DTINATIVO set are left out.
        /// </summary>
        public static string ObterSQL_CARGA_PRODUTO(string codFilial)
        {
            // TBLOFERTA lists non-cancelled programmed offers whose day range, compared after
            // TRUNC, contains today, and is outer-joined by auxiliary code and branch; PVENDA
            // takes the offer value when one matches, else the package price. EMBALAGEM falls back
            // to UNIDADE, a dash and QTUNIT, e.g. 'CX-12'. The stock columns use the same QTUNIT
            // guard and formulas as the product query, and the NCM view and supplier name cleanup
            // match it too.
            var SQL = string.Format(@"SELECT DISTINCT NVL(PCEMBALAGEM.DESCRICAOECF, PCPRODUT.DESCRICAO) PRODUTO
                                        ,PCPRODUT.CODPROD
                                        ,PCEMBALAGEM.CODAUXILIAR
                                        ,PCEMBALAGEM.CODFILIAL
                                        ,NVL(PCEMBALAGEM.EMBALAGEM,(PCEMBALAGEM.UNIDADE ||'-'|| PCEMBALAGEM.QTUNIT)) EMBALAGEM
                                        ,NVL(TBLOFERTA.POFERTA,PCEMBALAGEM.PVENDA) PVENDA
                                        ,TBLOFERTA.DTOFERTAINI || DECODE(TBLOFERTA.DTOFERTAINI,NULL,'',' à ') || TBLOFERTA.DTOFERTAFIM PERIODOOFERTA
                                        ,DECODE(NVL(PCEMBALAGEM.QTUNIT,0),0,1,PCEMBALAGEM.QTUNIT) QTUNIT
                                        ,(CASE WHEN PCEMBALAGEM.DTINATIVO IS NULL THEN 'Ativo'
                                                                            ELSE 'Inativo'
                                                                        END) ||
                                                                    (CASE WHEN PCPRODUT.OBS = 'PV' THEN ', Proibida a Venda'
                                                                            ELSE ''
                                                                        END) ||
                                                                    (CASE WHEN PCPRODUT.OBS2 = 'FL' THEN ', Fora de Linha'
                                                                            ELSE ''
                                                                        END) SITUACAO
                                        ,ROUND(GREATEST(PCEST.QTESTGER,0)/DECODE(NVL(PCEMBALAGEM.QTUNIT,0),0,1,PCEMBALAGEM.QTUNIT),2) ESTOQUE
                                        ,ROUND((GREATEST(NVL(PCEST.QTESTGER,0),0) - (PCEST.QTBLOQUEADA + PCEST.QTRESERV))/DECODE(NVL(PCEMBALAGEM.QTUNIT,0),0,1,PCEMBALAGEM.QTUNIT),2) ESTOQUEDISPONIVEL
                                        ,ROUND(NVL(PCEST.QTFRENTELOJA,0)/DECODE(NVL(PCEMBALAGEM.QTUNIT,0),0,1,PCEMBALAGEM.QTUNIT),2) ESTOQUELOJA
                                        ,ROUND((GREATEST(NVL(PCEST.QTESTGER,0),0) - NVL(PCEST.QTFRENTELOJA,0))/DECODE(NVL(PCEMBALAGEM.QTUNIT,0),0,1,PCEMBALAGEM.QTUNIT),2) ESTOQUEDEPOSITO
                                        ,NVL(PCEMBALAGEM.QTMAXGONDOLA,0) QTMAXGONDOLA
                                        ,NVL(PCEMBALAGEM.QTMINGONDOLA,0) QTMINGONDOLA
                                        ,NVL(PCEMBALAGEM.FATORCONVERSAO,0) FATORCONVERSAO
                                        ,PCEMBALAGEM.UNMEDIDA
                                        ,nvl(pcprodfilial.codlocalarmazenagem, 0 ) codlocalarmazenagem
                                       ,PCFORNEC.CODFORNEC
                                       ,regexp_replace(PCFORNEC.FORNECEDOR, '( *[[:punct:]])', '') FORNECEDOR
                                       ,NVL(NCM.percentfisica,0)   IMPOSTOPF 
                                       ,NVL(NCM.percentjuridica,0) IMPOSTOPJ
                                       ,PCPRODUT.CODFAB
                                       ,PCEMBALAGEM.DTEMISSAOETIQ DTEMISSAOETIQ
                                    FROM PCPRODUT,
                                        PCFORNEC,
                                        PCEMBALAGEM,
                                        PCEST,
                                        PCPRODFILIAL,
                                        (SELECT PCOFERTAPROGRAMADAC.CODFILIAL,
                                                PCOFERTAPROGRAMADAI.CODAUXILIAR,
                                                PCOFERTAPROGRAMADAI.VLOFERTA POFERTA,
                                                PCOFERTAPROGRAMADAC.DTINICIAL DTOFERTAINI,
                                                PCOFERTAPROGRAMADAC.DTFINAL DTOFERTAFIM
                                            FROM PCOFERTAPROGRAMADAC, PCOFERTAPROGRAMADAI
                                            WHERE PCOFERTAPROGRAMADAC.CODOFERTA = PCOFERTAPROGRAMADAI.CODOFERTA 
                                              AND PCOFERTAPROGRAMADAC.CODFILIAL = PCOFERTAPROGRAMADAI.CODFILIAL 
                                              AND PCOFERTAPROGRAMADAC.DTCANCEL IS NULL                                                                             
                                              AND TRUNC(SYSDATE) BETWEEN TRUNC(PCOFERTAPROGRAMADAC.DTINICIAL) AND TRUNC(PCOFERTAPROGRAMADAC.DTFINAL)) TBLOFERTA
                                        ,(SELECT CODFILIAL, CODNCM, percentfisica, percentjuridica, PERCFISICAESTNAC, PERCFISICAMUNICNAC               
                                                                                    , PERCENTFISICAIMPORTADO, PERCFISICAESTIMP, PERCFISICAMUNICIMP, PERCJURIDICESTNAC, PERCJURIDICMUNICNAC  
                                                                                    , PERCENTJURIDICAIMPORTADO, PERCJURIDICESTIMP, PERCJURIDICMUNICIMP                                      
                                                                                 FROM PCTRIBNCMFILIAL A                                                                                     
                                                                                WHERE CODFILIAL = (SELECT MIN(CODFILIAL)                                                                    
                                                                                                     FROM PCTRIBNCMFILIAL AA                                                                
                                                                                                    WHERE CODNCM = A.CODNCM                                                                 
                                                                                                      AND CODFILIAL IN ('{0}', '99'))) NCM 
                                    WHERE PCPRODUT.CODPROD = PCEMBALAGEM.CODPROD
                                    AND PCEST.CODPROD = PCEMBALAGEM.CODPROD
                                    AND PCPRODUT.codncmex = NCM.codncm(+)
                                    AND PCFORNEC.CODFORNEC = PCPRODUT.CODFORNEC
                                    AND PCEST.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                    AND PCPRODFILIAL.CODPROD = PCEMBALAGEM.CODPROD
                                    AND PCPRODFILIAL.CODFILIAL = PCEMBALAGEM.CODFILIAL
                                    AND TBLOFERTA.CODAUXILIAR(+) = PCEMBALAGEM.CODAUXILIAR
                                    AND TBLOFERTA.CODFILIAL(+) = PCEMBALAGEM.CODFILIAL
                                    AND PCPRODUT.DTEXCLUSAO IS NULL
                                    AND PCEMBALAGEM.CODFILIAL = '{0}' AND PCEMBALAGEM.DTINATIVO IS NULL
                                    ORDER BY PCPRODUT.CODPROD ,PCEMBALAGEM.CODAUXILIAR", EscapeLiteral(codFilial));

            // ORDER BY must stay the final clause of this text, because ObterSQL_ALTERACAO_PRODUTO
            // inserts its filter right before the last occurrence of that keyword.
            return SQL;
        }

        /// <summary>
        /// Reloads one product or package with exactly the columns and order of the full load,
        /// filtering on a code that may be either an auxiliary code or a product code.
        /// </summary>
        public static string ObterSQL_ALTERACAO_PRODUTO(string codFilial, string codProdOuCodAuxiliar)
        {
            // The load text is built first with the branch code already escaped inside it; only
            // the extra condition is added afterwards.
            var sqlCarga = ObterSQL_CARGA_PRODUTO(codFilial);
            // The ordinal search matches the keyword exactly, and LastIndexOf lands on the ORDER
            // BY at the end, the only one in the load query. Were the keyword ever gone, the -1
            // result would make Insert throw ArgumentOutOfRangeException.
            var posOrderBy = sqlCarga.LastIndexOf("ORDER BY", StringComparison.Ordinal);
            // The condition starts with AND because the text just before ORDER BY ends the outer
            // WHERE, and its parentheses keep the OR inside one term. The trailing line break and
            // spaces keep ORDER BY on its own line after the inserted text.
            var SQL = sqlCarga.Insert(posOrderBy, string.Format("AND (PCEMBALAGEM.CODAUXILIAR = {0} OR PCEMBALAGEM.CODPROD = {0})\r\n                                    ", Literal(codProdOuCodAuxiliar)));

            return SQL;
        }

        /// <summary>
        /// Returns a small record per product with product-level description, packaging and unit,
        /// storage location and available stock for the branch. A product is found when the given
        /// code equals its CODPROD, CODAUXILIAR or CODAUXILIAR2, or the CODAUXILIAR of any active
        /// package it has in the branch.
        /// </summary>
        public static string ObterSQL_PRODUTO_BASICO(string codFilial, string codProdOuCodauxiliar)
        {
            // Quoting '{1}' around EscapeLiteral gives the same text Literal would.
            // ESTOQUEDISPONIVEL here is in raw units, neither divided by QTUNIT nor clamped at
            // zero: QTESTGER 100, QTRESERV 10 and QTBLOQUEADA 5 give 85. Matching through IN
            // rather than a join keeps several matching packages from repeating the product. The
            // product still needs a PCEST row and a pcprodfilial row for the branch to appear.
            var SQL = string.Format(@"SELECT   PCPRODUT.CODPROD,
                                        PCPRODUT.DESCRICAO,
                                        PCPRODUT.EMBALAGEM,
                                        PCPRODUT.UNIDADE,
                                        nvl(pcprodfilial.codlocalarmazenagem, 0 ) codlocalarmazenagem,
                                        (PCEST.QTESTGER - PCEST.QTRESERV - PCEST.QTBLOQUEADA) ESTOQUEDISPONIVEL                                  
                                        FROM PCPRODUT, PCEST , pcprodfilial
                                        WHERE PCPRODUT.CODPROD = PCEST.CODPROD 
                                        AND PCEST.CODFILIAL = '{0}' 
                                        and pcprodut.codprod = pcprodfilial.codprod
                                        and pcprodfilial.codfilial = pcest.codfilial

                                        and PCPRODUT.codprod in (
                                                                  select produt.codprod 
                                                                   from pcprodut produt
                                                                      , pcembalagem 
                                                                  where produt.codprod = PCEMBALAGEM.codprod
                                                                    and PCEMBALAGEM.CODFILIAL = PCEST.CODFILIAL
                                                                    AND PCEMBALAGEM.DTINATIVO IS NULL  
                                                                    and '{1}' in (produt.CODPROD, produt.CODAUXILIAR, produt.CODAUXILIAR2, pcembalagem.codauxiliar)
                                                                 )", EscapeLiteral(codFilial), EscapeLiteral(codProdOuCodauxiliar));

            return SQL;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside an Oracle string literal, e.g. O'B
        /// becomes O''B, and a null value becomes an empty string. It adds no surrounding quotes,
        /// so callers place the result between quote marks in their SQL.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            // Replace acts on every occurrence, so two adjacent quotes become four and the literal
            // still reads back as the original two.
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Wraps the escaped value in quotes for use as a complete SQL literal: 12'3 gives '12''3'
        /// and null gives ''.
        /// </summary>
        private static string Literal(string value)
        {
            return "'" + EscapeLiteral(value) + "'";
        }
    }
}
