/*
 * Drives DataStore end to end on files in a fresh folder for each test. CreateTable and AddColumn
 * define a schema, and Save writes it. GetPageSource().GetAccessor then gives a table accessor:
 * SetValue followed by Commit adds a row, and FindRow and Query read rows back as IPropertyRow.
 * Other tests close and reopen the store and rebuild indexes when Open leaves IsClean false. They
 * also check which exception each bad name, kind, value, query or damaged file raises.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Database;
using Xunit;

namespace Tests.Database
{
    public class DataStoreTests
    {
        // A new store "game" in a new folder with table People(Name Text indexed, Age Integer indexed).
        private static DataStore newPeopleStore(string dir)
        {
            // The third AddColumn argument marks the column indexed, which Query relies on; an
            // unindexed column makes Query throw IndexException.
            DataStore store = new DataStore(dir, "game");
            TableSchema people = store.CreateTable("People");
            people.AddColumn("Name", ColumnKind.Text, true);
            people.AddColumn("Age", ColumnKind.Integer, true);
            store.Save();
            return store;
        }

        private static void insert(IStorageAccessor table, string name, int age)
        {
            // Both values go onto the accessor's pending row, and Commit stores them as one new
            // row.
            table.SetValue("Name", name);
            table.SetValue("Age", age);
            table.Commit();
        }

        private static List<string> names(IStorageCollection rows)
        {
            var result = new List<string>();
            foreach (IPropertyRow row in rows)
            {
                result.Add(row.GetString("Name"));
            }
            return result;
        }

        /// <summary>
        /// Opens an existing store and, when IsClean reports the indexes out of step with the
        /// records, runs Rebuild before handing the store back.
        /// </summary>
        private static DataStore reopen(string dir)
        {
            DataStore store = new DataStore(dir, "game");
            store.Open();
            if (!store.IsClean())
            {
                store.Rebuild();
            }
            return store;
        }

        [Fact]
        public void InsertsRowsAndQueriesThemByColumn()
        {
            DataStore store = newPeopleStore(TestSetup.NewFolder("db"));
            IStorageAccessor people = store.GetPageSource().GetAccessor("People");
            insert(people, "Ann", 30);
            insert(people, "Bob", 25);
            insert(people, "Anton", 41);
            insert(people, "Bea", 30);

            Assert.Equal(4, people.Count);
            // Equal: rows of the value in insertion order; Descending reverses.
            Assert.Equal(new List<string> { "Ann", "Bea" }, names(people.Query("Age", 30, QueryMode.Equal, SortOrder.None)));
            Assert.Equal(new List<string> { "Bea", "Ann" }, names(people.Query("Age", 30, QueryMode.Equal, SortOrder.Descending)));
            // Text compares ignoring case.
            Assert.Equal("Bob", people.FindRow("Name", "bob").GetString("Name"));
            Assert.Null(people.FindRow("Name", "Carl"));
            // Prefix: by value order.
            Assert.Equal(new List<string> { "Ann", "Anton" }, names(people.Query("Name", "an", QueryMode.Prefix, SortOrder.None)));
            // Range: both ends included, in value order.
            Assert.Equal(new List<string> { "Bob", "Ann", "Bea" }, names(people.Query("Age", 25, 30, QueryMode.Equal)));
            // The range 26 to 40 skips Bob at 25 and Anton at 41, leaving the two rows at 30 in
            // insertion order.
            Assert.Equal(new List<string> { "Ann", "Bea" }, names(people.Query("Age", 26, 40, QueryMode.Equal)));
            // No row lies between 50 and 60, since Anton at 41 is the oldest.
            Assert.Empty(people.Query("Age", 50, 60, QueryMode.Equal));
            // Range with Prefix: values starting with the upper end count as not above it.
            Assert.Equal(new List<string> { "Anton", "Bea", "Bob" }, names(people.Query("Name", "Anto", (object)"Bo", QueryMode.Prefix)));
            // Every row, in the column's order.
            Assert.Equal(new List<string> { "Bob", "Ann", "Bea", "Anton" }, names(people.Query("Age", QueryMode.Equal)));
            store.GetPageSource().Close();
        }

        [Fact]
        public void UpdatesAndDeletesRows()
        {
            DataStore store = newPeopleStore(TestSetup.NewFolder("db"));
            IStorageAccessor people = store.GetPageSource().GetAccessor("People");
            insert(people, "Ann", 30);
            insert(people, "Bob", 25);

            IPropertyRow ann = people.FindRow("Name", "ann");
            // Save writes the change back, so afterwards the Age index finds Ann under 31 and no
            // longer under 30.
            ann.SetValue("Age", 31);
            ann.Save();
            Assert.Equal(31, ann.GetInt("Age"));
            Assert.Empty(people.Query("Age", 30, QueryMode.Equal, SortOrder.None));
            Assert.Equal(new List<string> { "Ann" }, names(people.Query("Age", 31, QueryMode.Equal, SortOrder.None)));

            IPropertyRow bob = people.FindRow("Name", "Bob");
            bob.Delete();
            Assert.Equal(1, people.Count);
            Assert.Null(people.FindRow("Name", "Bob"));
            // Saving a row object after its Delete throws OperationException.
            Assert.Throws<OperationException>(() => bob.Save());

            // The old version of Ann and Bob are dead records: purging drops them and keeps Ann.
            Assert.Equal(2, people.PurgeDeleted());
            Assert.Equal(31, people.FindRow("Name", "Ann").GetInt("Age"));

            // Values set but not committed are forgotten by Rollback.
            people.SetValue("Name", "Carl");
            // SetValue alone marks the accessor IsDirty before any Commit.
            Assert.True(people.IsDirty);
            people.Rollback();
            // After Rollback nothing is pending, so this Commit adds no row and Count stays 1.
            people.Commit();
            Assert.Equal(1, people.Count);
            store.GetPageSource().Close();
        }

        [Fact]
        public void KeepsRowsAndBlobsAcrossCloseAndOpen()
        {
            string dir = TestSetup.NewFolder("db");
            DataStore store = new DataStore(dir, "game");
            TableSchema people = store.CreateTable("People");
            people.AddColumn("Name", ColumnKind.Text, true);
            people.AddColumn("Age", ColumnKind.Integer, true);
            // Photo is a Blob column and is added unindexed, because asking for an indexed Blob
            // column throws InvalidTypeException.
            people.AddColumn("Photo", ColumnKind.Blob, false);
            store.Save();
            IStorageAccessor table = store.GetPageSource().GetAccessor("People");
            table.SetValue("Name", "Ann");
            table.SetValue("Age", 30);
            // A blob value is passed as a Stream, and the stored bytes come back later through
            // GetStream.
            table.SetValue("Photo", new MemoryStream(Encoding.UTF8.GetBytes("ann.png")));
            table.Commit();
            insert(table, "Bob", 25);
            IPropertyRow ann = table.FindRow("Name", "Ann");
            ann.SetValue("Age", 31);
            ann.Save();
            // Before Close, Ann has been updated and Bob deleted, so the reopened store must show
            // only that later state.
            table.FindRow("Name", "Bob").Delete();
            store.GetPageSource().Close();

            DataStore again = reopen(dir);
            // A TableCount of 1 shows that Open read the schema back with its single table.
            Assert.Equal(1, again.TableCount());
            table = again.GetPageSource().GetAccessor("People");
            Assert.Equal(1, table.Count);
            Assert.Null(table.FindRow("Name", "Bob"));
            ann = table.FindRow("Name", "Ann");
            Assert.Equal(31, ann.GetInt("Age"));
            using (var reader = new StreamReader(ann.GetStream("Photo")))
            {
                Assert.Equal("ann.png", reader.ReadToEnd());
            }
            // A new row takes a fresh id after the stored ones.
            insert(table, "Carl", 40);
            // The query from 0 to 100 lists every row by Age: Carl at 40 comes after Ann at 31.
            Assert.Equal(new List<string> { "Ann", "Carl" }, names(table.Query("Age", 0, 100, QueryMode.Equal)));
            // A replaced or deleted blob leaves no file behind (Carl got an empty one).
            ann.SetValue("Photo", new MemoryStream(Encoding.UTF8.GetBytes("ann2.png")));
            ann.Save();
            using (var reader = new StreamReader(table.FindRow("Name", "Ann").GetStream("Photo")))
            {
                Assert.Equal("ann2.png", reader.ReadToEnd());
            }
            // Ann's current photo and Carl's empty one account for the two files, so the file of
            // Ann's first photo was removed when she was saved.
            Assert.Equal(2, Directory.GetFiles(dir, "*.blob").Length);
            ann.Delete();
            table.FindRow("Name", "Carl").Delete();
            Assert.Empty(Directory.GetFiles(dir, "*.blob"));
            again.GetPageSource().Close();
        }

        [Fact]
        public void QueriesByTwoColumnsThroughACompoundIndex()
        {
            DataStore store = new DataStore(TestSetup.NewFolder("db"), "game");
            TableSchema scores = store.CreateTable("Scores");
            scores.AddColumn("Player", ColumnKind.Integer, false);
            scores.AddColumn("Level", ColumnKind.Integer, false);
            // The compound index over Player then Level lets Query take an exact Player together
            // with a Level value or a Level range.
            scores.AddCompoundIndex("Player", "Level");
            store.Save();
            IStorageAccessor table = store.GetPageSource().GetAccessor("Scores");
            foreach (int[] row in new[] { new[] { 1, 3 }, new[] { 2, 2 }, new[] { 1, 1 }, new[] { 1, 5 } })
            {
                table.SetValue("Player", row[0]);
                table.SetValue("Level", row[1]);
                table.Commit();
            }
            var levels = new List<int>();
            // Player 1 with Level from 2 to 5 matches rows (1,3) and (1,5); row (1,1) is below the
            // range, and (2,2) has another player.
            foreach (IPropertyRow row in table.Query("Player", 1, "Level", 2, 5))
            {
                levels.Add(row.GetInt("Level"));
            }
            Assert.Equal(new List<int> { 3, 5 }, levels);
            // With a single Level value instead of a range, exactly one row has Player 2 and Level
            // 2, and none has Level 3.
            Assert.Single(table.Query("Player", 2, "Level", (object)2));
            Assert.Empty(table.Query("Player", 2, "Level", (object)3));
            store.GetPageSource().Close();
        }

        [Fact]
        public void RebuildsMissingAndStaleIndexes()
        {
            string dir = TestSetup.NewFolder("db");
            DataStore store = newPeopleStore(dir);
            IStorage source = store.GetPageSource();
            insert(source.GetAccessor("People"), "Ann", 30);
            // Flush puts the current index state on disk so that the Age index file can be copied
            // while it holds only Ann.
            source.Flush();
            // The Age index as it was before Bob: stale once Bob is in.
            string ageIndex = DatabaseFiles.BuildIndexPath(dir, "game", "People", "Age");
            byte[] staleAge = File.ReadAllBytes(ageIndex);
            insert(source.GetAccessor("People"), "Bob", 25);
            source.Close();

            // Deleting the Name index file leaves the reopened store unclean, and after Rebuild
            // the case-insensitive FindRow for bob shows the index is back.
            File.Delete(DatabaseFiles.BuildIndexPath(dir, "game", "People", "Name"));
            DataStore again = new DataStore(dir, "game");
            again.Open();
            Assert.False(again.IsClean());
            again.Rebuild();
            Assert.True(again.IsClean());
            Assert.Equal("Bob", again.GetPageSource().GetAccessor("People").FindRow("Name", "bob").GetString("Name"));
            again.GetPageSource().Close();

            // Restoring the Age index bytes from before Bob gives a file that is present but out
            // of step with the records, and Open detects this, so IsClean is false.
            File.WriteAllBytes(ageIndex, staleAge);
            again = new DataStore(dir, "game");
            again.Open();
            Assert.False(again.IsClean());
            // Until rebuilt, the table refuses queries rather than answer from the stale index.
            Assert.Throws<OperationException>(() => again.GetPageSource().GetAccessor("People"));
            again.Rebuild();
            // After the rebuild the Age index holds both rows again: Bob at 25 comes before Ann at
            // 30.
            Assert.Equal(new List<string> { "Bob", "Ann" }, names(again.GetPageSource().GetAccessor("People").Query("Age", 0, 100, QueryMode.Equal)));
            again.GetPageSource().Close();
        }

        [Fact]
        public void RejectsBadTablesColumnsAndValues()
        {
            DataStore store = new DataStore(TestSetup.NewFolder("db"), "game");
            TableSchema people = store.CreateTable("People");
            people.AddColumn("Name", ColumnKind.Text, true);
            people.AddColumn("Age", ColumnKind.Integer, false);
            // The schema is checked as it is built. A repeated table, an unknown table, a table
            // name with a space, a column name with a hyphen, a repeated column name, the Int64
            // kind, an indexed Blob, and a compound index over a missing column each throw their
            // own exception.
            Assert.Throws<DuplicateTableException>(() => store.CreateTable("People"));
            Assert.Throws<MissingTableException>(() => store.GetTable("Places"));
            Assert.Throws<InvalidNameException>(() => store.CreateTable("Bad name"));
            Assert.Throws<InvalidNameException>(() => people.AddColumn("a-b", ColumnKind.Text, false));
            Assert.Throws<InvalidNameException>(() => people.AddColumn("Name", ColumnKind.Integer, false));
            Assert.Throws<InvalidTypeException>(() => people.AddColumn("Big", ColumnKind.Int64, false));
            Assert.Throws<InvalidTypeException>(() => people.AddColumn("Photo", ColumnKind.Blob, true));
            Assert.Throws<KeyLookupException>(() => people.AddCompoundIndex("Name", "Town"));
            store.Save();

            IStorage source = store.GetPageSource();
            Assert.Throws<MissingTableException>(() => source.GetAccessor("Places"));
            IStorageAccessor table = source.GetAccessor("People");
            // A value is checked against its column's kind on SetValue, and an unknown column name
            // throws KeyLookupException.
            Assert.Throws<InvalidTypeException>(() => table.SetValue("Age", "thirty"));
            Assert.Throws<KeyLookupException>(() => table.SetValue("Town", "Rome"));
            table.SetValue("Name", "Ann");
            table.Commit();
            IPropertyRow ann = table.FindRow("Name", "Ann");
            // A row also throws InvalidTypeException when a column is read or written as the wrong
            // kind.
            Assert.Throws<InvalidTypeException>(() => ann.GetString("Age"));
            Assert.Throws<InvalidTypeException>(() => ann.SetValue("Name", 5));
            // Age was not set: it reads as its default.
            Assert.Equal(0, ann.GetInt("Age"));
            // Age was added unindexed, so querying it throws IndexException; a Prefix query on the
            // Text column Name with the number 5 throws QueryException.
            Assert.Throws<IndexException>(() => table.Query("Age", 0, QueryMode.Equal, SortOrder.None));
            Assert.Throws<QueryException>(() => table.Query("Name", 5, QueryMode.Prefix, SortOrder.None));
            // An open table cannot change its columns.
            Assert.Throws<OperationException>(() => people.AddColumn("Town", ColumnKind.Text, false));
            source.Close();
            // Once the page source is closed, it hands out no more accessors.
            Assert.Throws<OperationException>(() => source.GetAccessor("People"));
        }

        [Fact]
        public void ReportsCorruptFiles()
        {
            string dir = TestSetup.NewFolder("db");
            DataStore store = newPeopleStore(dir);
            IStorage source = store.GetPageSource();
            insert(source.GetAccessor("People"), "Ann", 30);
            source.Close();
            string records = DatabaseFiles.BuildTablePath(dir, "game", "People");
            byte[] good = File.ReadAllBytes(records);

            // A record cut short.
            File.WriteAllBytes(records, good[..(good.Length - 2)]);
            DataStore again = new DataStore(dir, "game");
            // Open reads the record file, so a file two bytes short throws CorruptFileException,
            // and Reset follows each failed Open on that store object.
            Assert.Throws<CorruptFileException>(() => again.Open());
            again.Reset();
            // Not a record file at all.
            File.WriteAllText(records, "not a table");
            again = new DataStore(dir, "game");
            Assert.Throws<CorruptFileException>(() => again.Open());
            again.Reset();
            // The good record bytes go back, so only the structure file is damaged in the cases
            // below.
            File.WriteAllBytes(records, good);

            // A structure file cut short, and one that is not a structure file.
            string structure = DatabaseFiles.BuildStructurePath(dir, "game");
            byte[] schema = File.ReadAllBytes(structure);
            File.WriteAllBytes(structure, schema[..(schema.Length - 3)]);
            Assert.Throws<CorruptFileException>(() => new DataStore(dir, "game").Open());
            // Keeping just the first six bytes tries a nearly empty structure file, after the
            // nearly complete one that was three bytes short.
            File.WriteAllBytes(structure, schema[..6]);
            Assert.Throws<CorruptFileException>(() => new DataStore(dir, "game").Open());
            File.WriteAllText(structure, "hello");
            Assert.Throws<CorruptFileException>(() => new DataStore(dir, "game").Open());
        }
    }
}
