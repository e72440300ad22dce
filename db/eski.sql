-- Older database (Exx_ConnectionString): the firms that FirmaTasi moves into the main database.

CREATE TABLE IF NOT EXISTS firmalar (
  FirmaId         INT AUTO_INCREMENT PRIMARY KEY,
  YeniFirmaId     INT          NOT NULL DEFAULT 0,
  FirmaAdi        VARCHAR(150) NOT NULL DEFAULT '',
  Yetkili         VARCHAR(100) NOT NULL DEFAULT '',
  Tel1            VARCHAR(30)  NOT NULL DEFAULT '',
  Cep             VARCHAR(30)  NOT NULL DEFAULT '',
  Ilce            VARCHAR(50)  NOT NULL DEFAULT '',
  Sehir           VARCHAR(50)  NOT NULL DEFAULT '',
  EPosta          VARCHAR(100) NOT NULL DEFAULT '',
  Web             VARCHAR(100) NOT NULL DEFAULT '',
  Aktif           INT          NOT NULL DEFAULT 1,
  OnlineSifre     INT          NOT NULL DEFAULT 0,
  Satis           INT          NOT NULL DEFAULT 0,
  BayiSatis       INT          NOT NULL DEFAULT 0,
  BayiKodu        VARCHAR(20)  NOT NULL DEFAULT '',
  ProgramTip      INT          NOT NULL DEFAULT 0,
  PcAdi           VARCHAR(100) NOT NULL DEFAULT '',
  VNo             VARCHAR(20)  NOT NULL DEFAULT '',
  ModulList       VARCHAR(100) NOT NULL DEFAULT '',
  Tutar           DOUBLE       NOT NULL DEFAULT 0,
  EkKullanici     INT          NOT NULL DEFAULT 1,
  HizliSatisAktif INT          NOT NULL DEFAULT 0,
  TarihInsert     DATETIME     NULL
);
