/*
 * Round-trips values through JsonSerializer. A tree built with add, addObject and addArray is
 * written to a file, read back with JsonSerializer.create, and checked getter by getter. The other
 * tests read hand-written UTF-8 text and feed malformed text both to createFromText and to
 * unSerialize followed by validate. They also check what missing files, resources and keys give:
 * null, an exception, or the passed or built-in default.
 */
using System.IO;
using System.Text;
using Game;
using ni.serialization;
using ni.utils.str;
using Xunit;

namespace Tests.Basics
{
    public class JsonSerializerTests
    {
        [Fact]
        public void WritesANestedFileAndReadsBackTheSameValues()
        {
            // built and saved the way the editors save dots, levels and configs
            var json = new JsonSerializer();
            json.add("id", 42);
            // 1L << 40 is 1099511627776, which is past the int range, so only getLong can bring it
            // back whole.
            json.add("big", 1L << 40);
            json.add("x", -12.375f);
            // 0.1f has no exact binary form, so reading back an equal value shows that the written
            // text is enough to restore the same float.
            json.add("tenth", 0.1f);
            json.add("whole", 3f);
            // Quotes, a newline, a tab, a non-ASCII letter and a backslash must all survive
            // writing and parsing for the string to compare equal.
            json.add("name", "say \"hi\"\n\tcafé \\ done");
            json.add("tag", Str.create("house"));
            json.add("visible", false);
            JsonSerializer position = json.addObject("position");
            position.add("y", 7.5f);
            JsonSerializer.Array items = json.addArray("items");
            items.addItem().add("type", "tree");
            items.addItem().addObject("inner").add("deep", true);
            json.addArray("empty");

            string path = Path.Combine(TestSetup.NewFolder("json"), "saved.txt");
            new TextFile(path).WriteAll(json.serialize());
            JsonSerializer read = JsonSerializer.create(path);

            Assert.NotNull(read);
            Assert.Equal(42, read.getInt("id"));
            Assert.Equal(1L << 40, read.getLong("big"));
            Assert.Equal(-12.375f, read.getFloat("x"));
            Assert.Equal(0.1f, read.getFloat("tenth"));
            Assert.Equal(3f, read.getFloat("whole"));
            Assert.Equal("say \"hi\"\n\tcafé \\ done", read.getString("name"));
            // Assert.Same is used because getStr returns the interned Str, the very object
            // Str.create gives for the same text.
            Assert.Same(Str.create("house"), read.getStr("tag"));
            // Passing the default true means only a stored false can make this pass.
            Assert.False(read.getBool("visible", true));
            Assert.Equal(7.5f, read.getObject("position").getFloat("y"));
            JsonSerializer.Array readItems = read.getArray("items");
            Assert.Equal(2, readItems.size());
            Assert.Equal("tree", readItems.getItem(0).getString("type"));
            Assert.True(readItems.getItem(1).getObject("inner").getBool("deep"));
            Assert.Equal(0, read.getArray("empty").size());

            // the compact form reads back the same
            Assert.Equal(read.serializeWithoutIndent(), JsonSerializer.createFromText(json.serializeWithoutIndent()).serializeWithoutIndent());
        }

        [Fact]
        public void ReadsAHandWrittenFile()
        {
            // a data file as people write it: UTF-8 with a byte order mark, compact and spaced parts, exponents, escapes
            string text = "{\"music\": [\"a.ogg\",\"b\\u00e9.ogg\"],\r\n \"speed\":1.5e1, \"count\": 3,\"angle\":-90.0,"
                + "\"layers\":{\"top\":{\"on\":true}}, \"note\": null}";
            string path = Path.Combine(TestSetup.NewFolder("json"), "data.txt");
            // new UTF8Encoding(true) writes a byte order mark before the text, which create has to
            // get past before parsing.
            File.WriteAllText(path, text, new UTF8Encoding(true));

            JsonSerializer read = JsonSerializer.create(path);

            JsonSerializer.Array music = read.getArray("music");
            Assert.Equal(2, music.size());
            Assert.Equal("a.ogg", music.getNode(0).Value);
            Assert.Equal("bé.ogg", music.getNode(1).Value);
            // 1.5e1 is 1.5 × 10, which is 15.
            Assert.Equal(15f, read.getFloat("speed"));
            // an integer read as a float and a float read as an int, as callers do with angles and counts
            Assert.Equal(3f, read.getFloat("count"));
            Assert.Equal(-90, read.getInt("angle"));
            Assert.True(read.getObject("layers").getObject("top").getBool("on"));
            // a JSON null reads as a missing value
            Assert.False(read.hasKey("note"));
            Assert.Equal("none", read.getString("note", "none"));
        }

        [Fact]
        public void MalformedTextGivesNoSerializer()
        {
            // Each text breaks one rule: empty input, a trailing comma, an unterminated string, a
            // missing closing bracket, text after the object, an unquoted key, and a misspelt
            // literal.
            string[] malformed =
            {
                "",
                "{\"a\": 1,}",
                "{\"a\": \"unterminated}",
                "{\"a\": [1, 2}",
                "{\"a\": 1} trailing",
                "{a: 1}",
                "{\"a\": tru}",
            };
            foreach (string text in malformed)
            {
                Assert.Null(JsonSerializer.createFromText(text));

                // LevelEditorConfig and Game2.ReadBuildVersion test validate() after unSerialize
                var json = new JsonSerializer();
                // Whether parsing failed is read through validate, which must be false for every
                // one of these texts.
                json.unSerialize(text);
                Assert.False(json.validate(), text);
            }

            string path = Path.Combine(TestSetup.NewFolder("json"), "broken.txt");
            new TextFile(path).WriteAll("{\"a\": ");
            // A file cut off right after the colon is malformed in the same way, so create gives
            // null.
            Assert.Null(JsonSerializer.create(path));
        }

        [Fact]
        public void MissingFilesAndKeysGiveDefaults()
        {
            string missing = Path.Combine(TestSetup.NewFolder("json"), "missing.txt");
            // With true as the second argument, a missing file gives null; the one-argument call
            // throws FileNotFoundException.
            Assert.Null(JsonSerializer.create(missing, true));
            Assert.Throws<FileNotFoundException>(() => JsonSerializer.create(missing));

            // game data looked up under Resources/Common (Achievements, ManuscriptEngine, Game2 read optional files this way)
            Str resource = Str.create("Config/noSuchFile-basics");
            // Passing false makes a missing resource give null, while the one-argument form
            // throws.
            Assert.Null(JsonSerializer.createFromTextFile(resource, false));
            Assert.Throws<FileNotFoundException>(() => JsonSerializer.createFromTextFile(resource));

            JsonSerializer json = JsonSerializer.createFromText("{\"present\": 1}");
            Assert.False(json.hasKey("absent"));
            Assert.Equal(5, json.getInt("absent", 5));
            Assert.Equal(7L, json.getLong("absent", 7L));
            Assert.Equal(2.5f, json.getFloat("absent", 2.5f));
            Assert.True(json.getBool("absent", true));
            // With no default given, getString gives an empty string and getStr gives the shared
            // Str.Empty, but an explicit null default is returned as is.
            Assert.Equal("", json.getString("absent"));
            Assert.Same(Str.Empty, json.getStr("absent"));
            Assert.Null(json.getStr("absent", null));
            Assert.Null(json.getObject("absent"));
            Assert.Null(json.getArray("absent"));

            int value;
            // The out form returns whether the key is present and writes either the default, 9, or
            // the stored value, 1.
            Assert.False(json.getInt("absent", out value, 9));
            Assert.Equal(9, value);
            Assert.True(json.getInt("present", out value, 9));
            Assert.Equal(1, value);
        }
    }
}
