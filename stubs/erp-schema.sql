-- STAND-IN, not the ERP's own schema: the tables, columns, sequences, routines and views that the
-- SQL in src/ uses, for MariaDB in Oracle mode (see stubs/Oracle.DataAccess). Column types are
-- plain choices, not the ERP's. It holds no rows. Load it with the mariadb client into an empty
-- database of a server started with lower_case_table_names=1 and a binary utf8mb4 collation.
CREATE TABLE pcacessocoletor (
  codusuario   INT,
  codrotina    INT,
  codpermissao INT,
  acesso       VARCHAR(1)
);
CREATE TABLE pcbonusc (
  numbonus     INT,
  codfilial    VARCHAR(2),
  codfuncrm    INT,
  datarm       DATETIME,
  dtfechamento DATETIME,
  dtcancel     DATETIME,
  obs          VARCHAR(100)
);
CREATE TABLE pcbonusi (
  numbonus   INT,
  codprod    INT,
  qtnf       DECIMAL(18,6),
  qtavaria   DECIMAL(18,6),
  qtentcx    DECIMAL(18,6),
  qtentun    DECIMAL(18,6),
  qtentrada  DECIMAL(18,6),
  dtvalidade DATETIME
);
CREATE TABLE pccarreg (
  numcar    INT,
  dt_cancel DATETIME
);
CREATE TABLE pccarregi (
  numcar      INT,
  codprod     INT,
  qt          DECIMAL(18,6),
  qtseparada  DECIMAL(18,6),
  codfuncconf INT,
  dtfimconf   DATETIME
);
CREATE TABLE pcclient (
  codcli            INT,
  cgcent            VARCHAR(18),
  cliente           VARCHAR(60),
  enderent          VARCHAR(40),
  bairroent         VARCHAR(40),
  municent          VARCHAR(40),
  estent            VARCHAR(2),
  cepent            VARCHAR(9),
  tipofj            VARCHAR(1),
  ieent             VARCHAR(15),
  empresaconveniada VARCHAR(1),
  codcliprinc       INT,
  bloqueio          VARCHAR(1)
);
CREATE TABLE pccob (
  codcob   VARCHAR(4),
  cartao   VARCHAR(1),
  convenio VARCHAR(1)
);
CREATE TABLE pcconcor (
  codconcor   INT,
  concorrente VARCHAR(60),
  ativo       VARCHAR(1)
);
CREATE TABLE pcconsum (
  numregiaopadrao  INT,
  proxnumpesquisa  INT,
  proxnuminventrot INT
);
CREATE TABLE pccontroi (
  codusuario  INT,
  codrotina   INT,
  codcontrole INT,
  acesso      VARCHAR(1)
);
CREATE TABLE pccortei (
  codprod         INT,
  qtseparada      DECIMAL(18,6),
  qtcortada       DECIMAL(18,6),
  codrotina       INT,
  data            DATETIME,
  hora            INT,
  minuto          INT,
  condvenda       INT,
  numcar          INT,
  numped          BIGINT,
  codfunc         INT,
  pvenda          DECIMAL(18,6),
  codfilial       VARCHAR(2),
  qtorig          DECIMAL(18,6),
  qtfalta         DECIMAL(18,6),
  codcli          INT,
  codusur         INT,
  codfuncconf     INT,
  codfuncsep      INT,
  dtfinalcheckout DATETIME,
  codemitenteped  INT,
  numseq          INT
);
CREATE TABLE pccota (
  codcotacao  BIGINT,
  numpesquisa INT,
  codconc     INT,
  codprod     INT,
  punit       DECIMAL(18,6),
  punitatac   DECIMAL(18,6),
  codusur     INT,
  data        DATETIME,
  datadoc     DATETIME,
  codfilial   VARCHAR(2),
  numregiao   INT,
  codplpag    INT
);
CREATE TABLE pccotac (
  numpesquisa   INT,
  codprod       INT,
  datageracao   DATETIME,
  codfilial     VARCHAR(2),
  descricao     VARCHAR(40),
  embalagem     VARCHAR(12),
  codfuncgera   INT,
  descricaopesq VARCHAR(60),
  codauxiliar   BIGINT,
  tipo          VARCHAR(1),
  situacao      VARCHAR(2)
);
CREATE TABLE pccotai (
  numpesquisa INT,
  codconcor   INT,
  codprod     INT,
  punit       DECIMAL(18,6),
  punitatac   DECIMAL(18,6),
  datalanc    DATETIME,
  codfunclanc INT,
  descricao   VARCHAR(40),
  codauxiliar BIGINT,
  codfilial   VARCHAR(2)
);
CREATE TABLE pccotap (
  numpesquisa INT,
  codconcor   INT,
  dtcadastro  DATETIME,
  codfunccad  INT
);
CREATE TABLE pcdepto (
  codepto   INT,
  descricao VARCHAR(40)
);
CREATE TABLE pcdevavariac (
  numtransvenda BIGINT,
  codfornec     INT,
  data          DATETIME,
  codfilial     VARCHAR(2),
  codfunclanc   INT,
  rotinalanc    INT
);
CREATE TABLE pcdevavariai (
  numtransvenda BIGINT,
  numseq        INT,
  codprod       INT,
  qtavaria      DECIMAL(18,6),
  codfilial     VARCHAR(2)
);
CREATE TABLE pcembalagem (
  codauxiliar     BIGINT,
  codprod         INT,
  codfilial       VARCHAR(2),
  embalagem       VARCHAR(12),
  unidade         VARCHAR(2),
  unmedida        VARCHAR(2),
  descricaoecf    VARCHAR(40),
  qtunit          DECIMAL(18,6),
  ptabela         DECIMAL(18,6),
  pvenda          DECIMAL(18,6),
  pvendaatac      DECIMAL(18,6),
  qtminimaatacado DECIMAL(18,6),
  qtmaxgondola    DECIMAL(18,6),
  qtmingondola    DECIMAL(18,6),
  fatorconversao  DECIMAL(18,6),
  dtinativo       DATETIME,
  dtofertaini     DATETIME,
  dtofertafim     DATETIME,
  dtemissaoetiq   DATETIME,
  excluido        VARCHAR(1)
);
CREATE TABLE pcempr (
  matricula   INT,
  nome        VARCHAR(40),
  codfilial   VARCHAR(2),
  usuariobd   VARCHAR(30),
  senhabd     VARCHAR(100),
  dt_exclusao DATETIME,
  codperfil   INT,
  situacao    VARCHAR(1)
);
CREATE TABLE pcendereco (
  codendereco INT,
  codprod     INT,
  codfilial   VARCHAR(2),
  deposito    INT,
  rua         INT,
  predio      INT,
  nivel       INT,
  apto        INT,
  tipoender   VARCHAR(2),
  tipopal     INT,
  situacao    VARCHAR(1)
);
CREATE TABLE pcest (
  codprod           INT,
  codfilial         VARCHAR(2),
  qtestger          DECIMAL(18,6),
  qtreserv          DECIMAL(18,6),
  qtbloqueada       DECIMAL(18,6),
  qtindeniz         DECIMAL(18,6),
  qtfrenteloja      DECIMAL(18,6),
  motivobloqestoque VARCHAR(100)
);
CREATE TABLE pcfilial (
  codigo          VARCHAR(2),
  numregiaopadrao INT
);
CREATE TABLE pcfornec (
  codfornec  INT,
  fornecedor VARCHAR(60),
  dtexclusao DATETIME
);
CREATE TABLE pcimpretiqcoletor (
  codauxiliar   BIGINT,
  codfunc       INT,
  qtemissaoetiq INT
);
CREATE TABLE pcinventmapa (
  codlocal  INT,
  descricao VARCHAR(40)
);
CREATE TABLE pcinventrot (
  numinvent               INT,
  codfilial               VARCHAR(2),
  codprod                 INT,
  codlocal                VARCHAR(10),
  nome                    VARCHAR(40),
  data                    DATETIME,
  numseq                  INT,
  codfuncmontagem         INT,
  dtatualizacao           DATETIME,
  dtcancel                DATETIME,
  qtestger                DECIMAL(18,6),
  inventariasomenteavaria VARCHAR(1),
  inventavaria            VARCHAR(1),
  alteroucontagem         VARCHAR(1),
  qt1                     DECIMAL(18,6),
  qt2                     DECIMAL(18,6),
  qt3                     DECIMAL(18,6),
  qtavaria1               DECIMAL(18,6),
  qtavaria2               DECIMAL(18,6),
  qtavaria3               DECIMAL(18,6),
  datacont1               DATETIME,
  datacont2               DATETIME,
  datacont3               DATETIME,
  qtestger1               DECIMAL(18,6),
  qtestger2               DECIMAL(18,6),
  qtestger3               DECIMAL(18,6),
  qtreserv1               DECIMAL(18,6),
  qtreserv2               DECIMAL(18,6),
  qtreserv3               DECIMAL(18,6),
  qtindeniz1              DECIMAL(18,6),
  qtindeniz2              DECIMAL(18,6),
  qtindeniz3              DECIMAL(18,6)
);
CREATE TABLE pclimcredcob (
  codcli  INT,
  codcob  VARCHAR(4),
  limcred DECIMAL(18,6)
);
CREATE TABLE pclocalarmazenagem (
  codfilial     VARCHAR(2),
  codlocal      INT,
  codimpressora INT
);
CREATE TABLE pcmotivoavaria (
  codmotivoavaria INT,
  descricao       VARCHAR(40)
);
CREATE TABLE pcmov (
  numbonus  INT,
  codfornec INT
);
CREATE TABLE pcmovloja (
  codmovloja          INT,
  codfilial           VARCHAR(2),
  tipo                VARCHAR(1),
  dtcadastro          DATETIME,
  dtbaixa             DATETIME,
  codfunexpedicao     INT,
  codfunbaixa         INT,
  codfuncad           INT,
  localabastecimento  VARCHAR(1),
  codrotina           INT,
  codlocalarmazenagem INT,
  codimp              INT
);
CREATE TABLE pcmovlojaitem (
  codmovloja        INT,
  codprod           INT,
  codauxiliar       BIGINT,
  qtlancamento      DECIMAL(18,6),
  qtregistrada      DECIMAL(18,6),
  qtregistrada2     DECIMAL(18,6),
  qtregistrada3     DECIMAL(18,6),
  qtfrentelojaant   DECIMAL(18,6),
  qtfrentelojaatual DECIMAL(18,6),
  codfuncad         INT,
  dtcadastro        DATETIME,
  motivo            VARCHAR(40)
);
CREATE TABLE pcmovpreent (
  numbonus      INT,
  codprod       INT,
  qt            DECIMAL(18,6),
  qtconf        DECIMAL(18,6),
  dtfimconf     DATETIME,
  numtransent   BIGINT,
  numtransvenda BIGINT,
  codfuncconf   INT
);
CREATE TABLE pcnfcan (
  dataemissao   DATETIME,
  codfunccanc   INT,
  datacanc      DATETIME,
  vltotal       DECIMAL(18,6),
  codcli        INT,
  motivo        VARCHAR(100),
  numped        BIGINT,
  numcar        INT,
  codrotina     INT,
  descricao     VARCHAR(100),
  codusur       INT,
  numorca       BIGINT,
  numorcafilial BIGINT,
  numpedrca     BIGINT,
  codplpag      INT,
  codcob        VARCHAR(4),
  codfilial     VARCHAR(2),
  origemped     VARCHAR(1),
  condvenda     INT,
  totpeso       DECIMAL(18,6),
  totvolume     DECIMAL(18,6),
  horacanc      DATETIME,
  numpedcli     BIGINT
);
CREATE TABLE pcnfcanitem (
  dataemissao DATETIME,
  codfunccanc INT,
  datacanc    DATETIME,
  codprod     INT,
  qt          DECIMAL(18,6),
  pvenda      DECIMAL(18,6),
  ptabela     DECIMAL(18,6),
  numseq      INT,
  codcli      INT,
  motivo      VARCHAR(100),
  numped      BIGINT,
  numcar      INT,
  descricao   VARCHAR(100),
  pbaserca    DECIMAL(18,6),
  horacanc    DATETIME,
  codauxiliar BIGINT
);
CREATE TABLE pcnfentpreent (
  numbonus    INT,
  numtransent BIGINT,
  codfilial   VARCHAR(2),
  dtcancel    DATETIME,
  obs         VARCHAR(100)
);
CREATE TABLE pcofertaprogramadac (
  codoferta INT,
  codfilial VARCHAR(2),
  dtinicial DATETIME,
  dtfinal   DATETIME,
  dtcancel  DATETIME
);
CREATE TABLE pcofertaprogramadai (
  codoferta   INT,
  codfilial   VARCHAR(2),
  codauxiliar BIGINT,
  vloferta    DECIMAL(18,6)
);
CREATE TABLE pcparametrorf (
  nome      VARCHAR(50),
  valor     VARCHAR(100),
  codfilial VARCHAR(2)
);
CREATE TABLE pcparamfilial (
  nome      VARCHAR(50),
  valor     VARCHAR(100),
  codfilial VARCHAR(2)
);
CREATE TABLE pcpedc (
  numped            BIGINT,
  numcar            INT,
  codfilial         VARCHAR(2),
  codcli            INT,
  posicao           VARCHAR(2),
  data              DATETIME,
  hora              INT,
  minuto            INT,
  codfuncsep        INT,
  codfuncconf       INT,
  dtinicialsep      DATETIME,
  dtfinalsep        DATETIME,
  horainicialsep    INT,
  minutoinicialsep  INT,
  horafinalsep      INT,
  minutofinalsep    INT,
  dtinicialcheckout DATETIME,
  dtfinalcheckout   DATETIME,
  vltotal           DECIMAL(18,6),
  vlatend           DECIMAL(18,6),
  codusur           INT,
  numorca           BIGINT,
  numorcafilial     BIGINT,
  numpedrca         BIGINT,
  codplpag          INT,
  codcob            VARCHAR(4),
  origemped         VARCHAR(1),
  condvenda         INT,
  totpeso           DECIMAL(18,6),
  totvolume         DECIMAL(18,6),
  numpedcli         BIGINT,
  codemitente       INT
);
CREATE TABLE pcpedi (
  numped          BIGINT,
  codprod         INT,
  codauxiliar     BIGINT,
  numseq          INT,
  numcar          INT,
  qt              DECIMAL(18,6),
  qtseparada      DECIMAL(18,6),
  qtapanha        DECIMAL(18,6),
  qtunitemb       DECIMAL(18,6),
  qtorig          DECIMAL(18,6),
  qtfalta         DECIMAL(18,6),
  codfuncsep      INT,
  codfuncconf     INT,
  dtinicialsep    DATETIME,
  dtfinalsep      DATETIME,
  dataconf        DATETIME,
  data            DATETIME,
  pvenda          DECIMAL(18,6),
  ptabela         DECIMAL(18,6),
  pbaserca        DECIMAL(18,6),
  codcli          INT,
  numlote         VARCHAR(20),
  codfilialretira VARCHAR(2),
  dtcancel        DATETIME
);
CREATE TABLE pcprest (
  codcli INT,
  codcob VARCHAR(4),
  valor  DECIMAL(18,6),
  dtpag  DATETIME
);
CREATE TABLE pcprodavaria (
  codavaria       BIGINT,
  codfilial       VARCHAR(2),
  codprod         INT,
  codfornec       INT,
  data            DATETIME,
  codmotivoavaria INT,
  qt              DECIMAL(18,6),
  numlote         VARCHAR(20),
  obs             VARCHAR(100),
  codfunclanc     INT,
  rotinalanc      VARCHAR(20),
  estacao         VARCHAR(20),
  qtoriginal      DECIMAL(18,6)
);
CREATE TABLE pcprodfilial (
  codprod             INT,
  codfilial           VARCHAR(2),
  qtminimaatacado     DECIMAL(18,6),
  foralinha           VARCHAR(1),
  revenda             VARCHAR(1),
  codlocalarmazenagem INT
);
CREATE TABLE pcprodut (
  codprod      INT,
  descricao    VARCHAR(40),
  embalagem    VARCHAR(12),
  unidade      VARCHAR(2),
  codfornec    INT,
  codfab       VARCHAR(30),
  codncmex     VARCHAR(15),
  obs          VARCHAR(2),
  obs2         VARCHAR(2),
  dtexclusao   DATETIME,
  codauxiliar  BIGINT,
  codauxiliar2 BIGINT,
  qtunitcx     DECIMAL(18,6),
  prazoval     INT,
  pesobruto    DECIMAL(18,6),
  codepto      INT,
  codsec       INT,
  codfilial    VARCHAR(2)
);
CREATE TABLE pcrotinacoletor (
  codrotina      INT,
  descricao      VARCHAR(40),
  conexao        VARCHAR(20),
  nomeformulario VARCHAR(100)
);
CREATE TABLE pcsecao (
  codsec    INT,
  descricao VARCHAR(40)
);
CREATE TABLE pctabdev (
  coddevol INT,
  motivo   VARCHAR(40),
  tipo     VARCHAR(2)
);
CREATE TABLE pctribncmfilial (
  codfilial                VARCHAR(2),
  codncm                   VARCHAR(15),
  percentfisica            DECIMAL(18,6),
  percentjuridica          DECIMAL(18,6),
  percfisicaestnac         DECIMAL(18,6),
  percfisicamunicnac       DECIMAL(18,6),
  percentfisicaimportado   DECIMAL(18,6),
  percfisicaestimp         DECIMAL(18,6),
  percfisicamunicimp       DECIMAL(18,6),
  percjuridicestnac        DECIMAL(18,6),
  percjuridicmunicnac      DECIMAL(18,6),
  percentjuridicaimportado DECIMAL(18,6),
  percjuridicestimp        DECIMAL(18,6),
  percjuridicmunicimp      DECIMAL(18,6)
);
CREATE TABLE temp_log (
  temp_log VARCHAR(4000)
);

CREATE SEQUENCE dfseq_pccota;
CREATE SEQUENCE dfseq_pcprodavaria;

CREATE VIEW mv_precos_aux AS
  SELECT codauxiliar, codfilial, codauxiliar codauxiliarcx, pvenda, ptabela, pvendaatac, qtminimaatacado,
         embalagem embalagemcx, qtminimaatacado qtminataccx, pvenda pvendacx, pvendaatac pvendaataccx, qtunit qtunitcx
    FROM pcembalagem;

CREATE VIEW user_objects AS
  SELECT UPPER(routine_name) object_name, routine_type object_type, 'VALID' status
    FROM information_schema.routines
   WHERE routine_schema = DATABASE();

SET sql_mode = 'ORACLE';
DELIMITER //

-- The stand-in keeps passwords as they are given.
CREATE FUNCTION decrypt(senha VARCHAR2, usuario VARCHAR2) RETURN VARCHAR2 AS
BEGIN
  RETURN senha;
END;
//

-- A product's prices in one branch, carried as 'pvenda;pvendaatac' for COLUNA_PRECO to split.
CREATE FUNCTION buscaprecos(p_codfilial VARCHAR2, p_numregiao NUMBER, p_codauxiliar NUMBER, p_data DATE) RETURN VARCHAR2 AS
  v_precos VARCHAR2(100);
BEGIN
  SELECT MAX(pvenda || ';' || pvendaatac) INTO v_precos
    FROM pcembalagem
   WHERE codfilial = p_codfilial AND codauxiliar = p_codauxiliar;
  RETURN v_precos;
END;
//

CREATE FUNCTION coluna_preco(p_precos VARCHAR2, p_coluna VARCHAR2) RETURN NUMBER AS
BEGIN
  RETURN NULLIF(SUBSTRING_INDEX(p_precos, ';', CASE p_coluna WHEN 'PVENDA' THEN 1 ELSE -1 END), '');
END;
//

CREATE PACKAGE paramfilial AS
  FUNCTION obtercomovarchar2(p_nome VARCHAR2, p_codfilial VARCHAR2) RETURN VARCHAR2;
END;
//

CREATE PACKAGE BODY paramfilial AS
  FUNCTION obtercomovarchar2(p_nome VARCHAR2, p_codfilial VARCHAR2) RETURN VARCHAR2 AS
    v_valor VARCHAR2(100);
  BEGIN
    SELECT MAX(valor) INTO v_valor FROM pcparamfilial WHERE nome = p_nome AND codfilial = p_codfilial;
    RETURN v_valor;
  END;
END;
//

CREATE PACKAGE pkg_estoque AS
  FUNCTION estoque_disponivel(p_codprod NUMBER, p_codfilial VARCHAR2, p_lote VARCHAR2, p_data DATE) RETURN NUMBER;
  PROCEDURE reserva_alterar(p_identificador VARCHAR2, p_codprod NUMBER, p_numseq NUMBER, p_operacao VARCHAR2,
                            p_msg OUT VARCHAR2, p_codfunc NUMBER);
END;
//

CREATE PACKAGE BODY pkg_estoque AS
  -- General stock less what is reserved and blocked.
  FUNCTION estoque_disponivel(p_codprod NUMBER, p_codfilial VARCHAR2, p_lote VARCHAR2, p_data DATE) RETURN NUMBER AS
    v_qt NUMBER;
  BEGIN
    SELECT SUM(NVL(qtestger, 0) - NVL(qtreserv, 0) - NVL(qtbloqueada, 0)) INTO v_qt
      FROM pcest WHERE codprod = p_codprod AND codfilial = p_codfilial;
    RETURN v_qt;
  END;

  -- 'FQ' releases the quantity cut from an order line (QTORIG - QT) from the branch's reservation.
  PROCEDURE reserva_alterar(p_identificador VARCHAR2, p_codprod NUMBER, p_numseq NUMBER, p_operacao VARCHAR2,
                            p_msg OUT VARCHAR2, p_codfunc NUMBER) AS
  BEGIN
    IF p_operacao = 'FQ' THEN
      UPDATE pcest
         SET qtreserv = NVL(qtreserv, 0) - (SELECT SUM(NVL(i.qtorig, 0) - NVL(i.qt, 0)) FROM pcpedi i
                                             WHERE i.numped = p_identificador AND i.codprod = p_codprod AND i.numseq = p_numseq)
       WHERE codprod = p_codprod
         AND codfilial = (SELECT c.codfilial FROM pcpedc c WHERE c.numped = p_identificador);
    END IF;
    p_msg := 'OK';
  END;
END;
//

-- Only its existence is checked.
CREATE PROCEDURE p_pc_lancamento_corte AS
BEGIN
  NULL;
END;
//

DELIMITER ;
