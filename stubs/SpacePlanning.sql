-- Schema of the stand-in's database, SpacePlanning.db in the working directory.
CREATE TABLE Planogram (DBKey INTEGER PRIMARY KEY, Name TEXT, LayoutFileName TEXT);
