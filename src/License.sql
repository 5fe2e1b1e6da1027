-- The licence module's tables. Keys are given by the database.
CREATE TABLE PurchasedLicense (
  LicenseKey INTEGER PRIMARY KEY AUTOINCREMENT,
  LicenseName TEXT NOT NULL,
  LicenseType TEXT NOT NULL,
  LicenseContent TEXT NOT NULL
);
CREATE TABLE ServerLicense (
  ServerLicenseKey INTEGER PRIMARY KEY AUTOINCREMENT,
  LicenseKey INTEGER NOT NULL REFERENCES PurchasedLicense (LicenseKey),
  ServerName TEXT NOT NULL,
  ProcessorCount INTEGER NOT NULL,
  EncryptedContent TEXT NOT NULL
);
CREATE TABLE UserLicense (
  UserKey INTEGER NOT NULL,
  LicenseKey INTEGER NOT NULL REFERENCES PurchasedLicense (LicenseKey),
  EncryptedContent TEXT NOT NULL,
  PRIMARY KEY (UserKey, LicenseKey)
);
