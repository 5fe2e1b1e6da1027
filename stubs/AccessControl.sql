-- Stand-in of the framework's user directory: the people that licences are given to.
CREATE TABLE AccessUser (
  UserKey INTEGER PRIMARY KEY,
  UserName TEXT NOT NULL,
  FirstName TEXT,
  LastName TEXT,
  Department TEXT,
  Section TEXT,
  Supervisor TEXT
);
