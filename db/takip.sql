-- Main database (Takip_ConnectionString). Dates are text in the formats the code writes:
-- "yyyy-MM-dd HH:mm" (Helpers.GetNow), and "yyyy-MM-dd" for TarihKapanis (empty or NULL: no end).

CREATE TABLE IF NOT EXISTS firma_kart (
  FirmaId      INT AUTO_INCREMENT PRIMARY KEY,
  FirmaAdi     VARCHAR(150) NOT NULL DEFAULT '',
  YetkiliAdi   VARCHAR(100) NOT NULL DEFAULT '',
  Telefon1     VARCHAR(30)  NOT NULL DEFAULT '',
  Telefon2     VARCHAR(30)  NOT NULL DEFAULT '',
  Adres        VARCHAR(250) NOT NULL DEFAULT '',
  Ilce         VARCHAR(50)  NOT NULL DEFAULT '',
  Sehir        VARCHAR(50)  NOT NULL DEFAULT '',
  VergiDaire   VARCHAR(50)  NOT NULL DEFAULT '',
  VergiNo      VARCHAR(20)  NOT NULL DEFAULT '',
  EPosta       VARCHAR(100) NOT NULL DEFAULT '',
  Web          VARCHAR(100) NOT NULL DEFAULT '',
  BayiSatis    INT          NOT NULL DEFAULT 0,
  BayiKodu     VARCHAR(20)  NOT NULL DEFAULT '',
  OnayCerez    INT          NOT NULL DEFAULT 0,
  OnayAcikRiza INT          NOT NULL DEFAULT 0,
  OnayKVKK     INT          NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS firma_detay (
  FirmaId      INT NOT NULL,
  ProgramId    INT NOT NULL,
  ModulList    VARCHAR(100) NOT NULL DEFAULT '',
  SistemAktif  INT          NOT NULL DEFAULT 1,
  SatisDurum   INT          NOT NULL DEFAULT 1,
  SatisFiyat   DOUBLE       NOT NULL DEFAULT 0,
  PCKullanici  INT          NOT NULL DEFAULT 1,
  LisansAktif  INT          NOT NULL DEFAULT 0,
  LisansIptal  INT          NOT NULL DEFAULT 0,
  VUpdate      INT          NOT NULL DEFAULT 1,
  VersiyonNo   VARCHAR(20)  NOT NULL DEFAULT '',
  SirketSayi   INT          NOT NULL DEFAULT 0,
  SirketAdi    VARCHAR(150) NOT NULL DEFAULT '',
  ModemIp      VARCHAR(45)  NOT NULL DEFAULT '',
  Aciklama     VARCHAR(250) NOT NULL DEFAULT '',
  TarihInstall VARCHAR(19)  NULL,
  TarihLisans  VARCHAR(19)  NULL,
  TarihKapanis VARCHAR(10)  NULL,
  TarihUpdate  VARCHAR(19)  NULL,
  PRIMARY KEY (FirmaId, ProgramId)
);

CREATE TABLE IF NOT EXISTS firma_pc (
  PcId         INT AUTO_INCREMENT PRIMARY KEY,
  FirmaId      INT          NOT NULL,
  ProgramId    INT          NOT NULL,
  MainId       VARCHAR(100) NOT NULL DEFAULT '',
  MacId        VARCHAR(100) NOT NULL DEFAULT '',
  PcAktif      INT          NOT NULL DEFAULT 1,
  PcTanim      VARCHAR(50)  NOT NULL DEFAULT '',
  PcAdi        VARCHAR(100) NOT NULL DEFAULT '',
  VersiyonNo   VARCHAR(20)  NOT NULL DEFAULT '',
  TarihInsert  VARCHAR(19)  NULL,
  TarihUpdate  VARCHAR(19)  NULL
);

CREATE TABLE IF NOT EXISTS firma_log (
  LogId        INT AUTO_INCREMENT PRIMARY KEY,
  FirmaId      INT          NOT NULL,
  ProgramId    INT          NOT NULL,
  Tarih        VARCHAR(19)  NULL,
  SatisDurum   INT          NOT NULL DEFAULT 0,
  SistemAktif  INT          NOT NULL DEFAULT 1,
  VersiyonNo   VARCHAR(20)  NOT NULL DEFAULT '',
  PcId         INT          NOT NULL DEFAULT 0,
  PcTanim      VARCHAR(50)  NOT NULL DEFAULT '',
  PcAdi        VARCHAR(100) NOT NULL DEFAULT '',
  MainId       VARCHAR(100) NOT NULL DEFAULT '',
  MacId        VARCHAR(100) NOT NULL DEFAULT '',
  ModemIp      VARCHAR(45)  NOT NULL DEFAULT '',
  SirketSayi   INT          NOT NULL DEFAULT 0,
  SirketAdi    VARCHAR(150) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS firma_mesaj (
  MesajId      INT AUTO_INCREMENT PRIMARY KEY,
  FirmaId      INT          NOT NULL,
  ProgramId    INT          NOT NULL DEFAULT 0,
  GenelMesajId INT          NOT NULL DEFAULT 0,
  MesajTarih   VARCHAR(19)  NULL,
  Konu         VARCHAR(150) NOT NULL DEFAULT '',
  Mesaj        TEXT         NULL,
  Okundu       INT          NOT NULL DEFAULT 0,
  OkumaTarih   VARCHAR(19)  NULL,
  UrlAdi       VARCHAR(100) NOT NULL DEFAULT '',
  UrlAdres     VARCHAR(250) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS genel_mesaj (
  MesajId      INT AUTO_INCREMENT PRIMARY KEY,
  ProgramId    INT          NOT NULL DEFAULT 0,
  Tarih        VARCHAR(19)  NULL,
  Konu         VARCHAR(150) NOT NULL DEFAULT '',
  Mesaj        TEXT         NULL,
  UrlAdi       VARCHAR(100) NOT NULL DEFAULT '',
  UrlAdres     VARCHAR(250) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS firma_oneri (
  OneriId      INT AUTO_INCREMENT PRIMARY KEY,
  FirmaId      INT          NOT NULL,
  PcId         INT          NOT NULL DEFAULT 0,
  ProgramId    VARCHAR(20)  NOT NULL DEFAULT '',
  VersiyonNo   VARCHAR(20)  NOT NULL DEFAULT '',
  SatisDurum   INT          NOT NULL DEFAULT 1,
  MesajTarih   VARCHAR(19)  NULL,
  MesajIcerik  TEXT         NULL,
  MesajYanit   TEXT         NULL
);

CREATE TABLE IF NOT EXISTS firma_sifre (
  SifreId      INT AUTO_INCREMENT PRIMARY KEY,
  Tarih        VARCHAR(19)  NULL,
  FirmaId      INT          NOT NULL,
  PcId         INT          NOT NULL,
  ProgramId    INT          NOT NULL,
  PcAdi        VARCHAR(100) NOT NULL DEFAULT '',
  MainId       VARCHAR(100) NOT NULL DEFAULT '',
  MacId        VARCHAR(100) NOT NULL DEFAULT '',
  ModemIp      VARCHAR(45)  NOT NULL DEFAULT '',
  LisansNo     VARCHAR(100) NOT NULL DEFAULT '',
  KorumaNo     VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS tool_hatalog (
  HataId       INT AUTO_INCREMENT PRIMARY KEY,
  url          VARCHAR(250) NOT NULL DEFAULT '',
  tablo        VARCHAR(100) NOT NULL DEFAULT '',
  sorgu        TEXT         NULL,
  hata         TEXT         NULL,
  islem        VARCHAR(100) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS tool_ip_blocklist (
  ModemIp      VARCHAR(45)  PRIMARY KEY,
  IpDurum      INT          NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS bayi_kart (
  BayiId       INT AUTO_INCREMENT PRIMARY KEY,
  BayiKodu     VARCHAR(20)  NOT NULL,
  BayiAdi      VARCHAR(150) NOT NULL DEFAULT '',
  Yetkili      VARCHAR(100) NOT NULL DEFAULT '',
  Telefon      VARCHAR(30)  NOT NULL DEFAULT '',
  Sehir        VARCHAR(50)  NOT NULL DEFAULT ''
);
