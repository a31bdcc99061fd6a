using App.Events;
using Application;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using Xunit;

namespace Tests.Services
{
    public class LocalizationTests
    {
        [Fact]
        public void KeyGivesItsTextInTheChosenLocale()
        {
            int langLoaded = 0;
            IListenerHolder listener = GameLangLoadedEvent.registerListener(delegate (GameLangLoadedEvent evt) { langLoaded++; });
            try
            {
                Game2.Platform.setLocale(Str.create("en"));
                Assert.Equal("Yes", Game2.Platform.localize(Str.create("%YES_BTN%")));
                Assert.Equal("Taltedex", Game2.Platform.localize(Str.create("%ProductName%")));

                Game2.Platform.setLocale(Str.create("ru"));
                Assert.Equal("Да", Game2.Platform.localize(Str.create("%YES_BTN%")));
                // texts (TextObjectTMP lines, dialog texts) go through Translate
                Assert.Equal("Да", Game2.Platform.A("%YES_BTN%"));
                // BaseBootManager renames the company and product when this event comes
                Assert.Equal(2, langLoaded);
            }
            finally
            {
                listener.unlisten();
            }
        }

        [Fact]
        public void ATextSetByItsKeyIsSavedWithTheKeyAndReadBackInTheLocale()
        {
            Game2.Platform.setLocale(Str.create("en"));
            TextObjectTMP text = BaseObject.createObject<TextObjectTMP>(null, true);
            TextObjectTMP copy = BaseObject.createObject<TextObjectTMP>(null, true);
            NITextContainer box = BaseObject.createObject<NITextContainer>(null, true);
            try
            {
                text.setFontStyle(Str.create("MyriadProSemiboldNormalBlack24"));
                text.setText("%YES_BTN%");
                Assert.Equal("Yes", text.getText());
                JsonSerializer saved = new JsonSerializer();
                text.serialize(saved);
                Assert.Equal("%YES_BTN%", saved.getString("text", ""));

                // a text container saves its text object's text the same way
                box.Text.setFontStyle(Str.create("MyriadProSemiboldNormalBlack24"));
                box.Text.setText("%YES_BTN%");
                JsonSerializer boxSaved = new JsonSerializer();
                box.serialize(boxSaved);
                Assert.Equal("%YES_BTN%", boxSaved.getString("text", ""));

                Game2.Platform.setLocale(Str.create("ru"));
                copy.unSerialize(saved);
                Assert.Equal("Да", copy.getText());
            }
            finally
            {
                Game2.Platform.setLocale(Str.create("en"));
                text.destroy();
                copy.destroy();
                box.destroy();
            }
        }

        [Fact]
        public void UnknownKeyOrPlainTextIsGivenBackAsWritten()
        {
            Game2.Platform.setLocale(Str.create("en"));
            // AuthorsWindow counts the %credits_N% keys until one comes back unchanged
            Assert.Equal("%credits_999%", Game2.Platform.localize(Str.create("%credits_999%")));

            // TextObjectTMP.setText passes every line through Translate. The game interns many lower-case words
            // (variable names, tags...); a line of plain text must not come back lower-cased because of that.
            Str.create("play");
            Assert.Equal("Play", Game2.Platform.A("Play"));
        }
    }
}
