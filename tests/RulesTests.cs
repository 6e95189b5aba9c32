/*
 * Tests the voice command parser, the speech grammar builder and the AddEntity helpers for people
 * and couples against a Brain loaded from data/core.txt and data/words.txt. xUnit builds a new
 * RulesTests for each test, so each test starts from freshly loaded data and its changes do not
 * carry into the others.
 */
using System;
using System.IO;
using Grace.VoiceCommands;
using Grace.VoiceGrammar;
using Plato;
using Plato.Core;
using Xunit;

namespace Grace.Tests {
    public class RulesTests {
        /// <summary>
        /// Only the core and words texts are given; the other constructor arguments are empty
        /// strings.
        /// </summary>
        private readonly Brain brain = new PlatoInstance(File.ReadAllText("data/core.txt"), "", File.ReadAllText("data/words.txt"), "", "", "", "").Brain;

        [Fact]
        public void ParserReadsNamedFragmentsGroupsAndEntityTypes() {
            // Blank lines, including CRLF ones, are skipped, so five lines yield three fragments.
            // A "name:" prefix makes a named fragment that is not a command. Spaces around "|"
            // inside a group are dropped.
            var fragments = Parser.Parse("animal: [dog | cat]\r\n\r\nwho is {first_name} (please)\n{first_name}'s [phone number | address]");
            Assert.Equal(3, fragments.Count);
            Assert.False(fragments[0].IsCommand);
            Assert.Equal("animal", fragments[0].Name);
            Assert.Equal("[dog|cat]", fragments[0].ToString());
            Assert.True(fragments[1].IsCommand);
            Assert.Equal("who is {first_name} (please)", fragments[1].ToString());
            Assert.Equal("{first_name}'s [phone number|address]", fragments[2].ToString());
        }

        [Fact]
        public void ParserReportsBadSpecifications() {
            // Parse puts a "Line n:" prefix on errors. ParseVoiceFragment errors have no prefix,
            // and a name with nothing after it counts as empty.
            Assert.Equal("Line 2: The entity type '{first_name' is missing its closing brace.",
                         Assert.Throws<Exception>(() => Parser.Parse("yes\n\nwho is {first_name")).Message);
            Assert.Equal("The voice command specification is empty.",
                         Assert.Throws<Exception>(() => Parser.ParseVoiceFragment("animal: ")).Message);
            Assert.Equal("The group '[dog | cat' is missing its closing bracket.",
                         Assert.Throws<Exception>(() => Parser.ParseVoiceFragment("who is a [dog | cat")).Message);
        }

        [Fact]
        public void GrammarHasFragmentsCommandsAndWordListsOfEntityTypes() {
            // '7' is made a first_name, yet the expected first_name rule lists only Sam, Mary,
            // Alice and Bob, so the builder leaves this id out.
            brain.CreateRelationship(brain.GetOrCreate("'7'"), brain.IsA, brain.Get("first_name"));
            var grammar = new GrammarBuilder(brain).BuildGrammar(Parser.Parse("animal: [dog | cat]\n{animal} (please)\nwho is {first_name}'s"));
            // Rule0 always says "Grace". Named fragments become rules under their own name and are
            // not TOPLEVEL. Commands are numbered by their position after Rule0 (Rule2, Rule3).
            // Optional parts are wrapped in O and L elements, and each entity type a command uses
            // is added at the end as a word list.
            Assert.Equal("<GRAMMAR>\r\n\r\n" +
                         "<RULE NAME=\"Rule0\" TOPLEVEL=\"ACTIVE\"><P>Grace</P></RULE>\r\n" +
                         "<RULE NAME=\"animal\">\r\n<L>\r\n<P>dog</P>\r\n<P>cat</P>\r\n</L>\r\n</RULE>\r\n\r\n" +
                         "<RULE NAME=\"Rule2\" TOPLEVEL=\"ACTIVE\">\r\n<RULEREF NAME=\"animal\"/>\r\n<O>\r\n<L>\r\n<P>please</P>\r\n</L>\r\n</O>\r\n</RULE>\r\n\r\n" +
                         "<RULE NAME=\"Rule3\" TOPLEVEL=\"ACTIVE\">\r\n<P>who</P>\r\n<P>is</P>\r\n<RULEREF NAME=\"first_name\"/>\r\n<P>'s</P>\r\n</RULE>\r\n\r\n" +
                         "<RULE NAME=\"first_name\"><L>\r\n<P>Sam</P>\r\n<P>Mary</P>\r\n<P>Alice</P>\r\n<P>Bob</P>\r\n</L>\r\n</RULE>\r\n\r\n" +
                         "</GRAMMAR>\r\n", grammar);
        }

        [Fact]
        public void PersonIdAndWordsComeFromTheNames() {
            // The id "MaryAnnLee" joins the first and last names without spaces. The nickname
            // 'Annie' becomes a kind of this person, and the full name 'Mary Ann Lee' is created
            // as a word.
            Assert.True(AddEntity.AddPerson(brain, "Mary Ann", "Lee", "Annie", "", "", true));
            var person = brain.Get("MaryAnnLee");
            Assert.True(person.IsA(brain.Get("person")));
            Assert.True(brain.Get("'Mary Ann'").IsA(brain.Get("first_name")));
            Assert.True(brain.Get("'Lee'").IsA(brain.Get("last_name")));
            Assert.True(brain.Get("'Annie'").IsA(person));
            Assert.Equal("'Mary Ann'", person.Get(brain.Get("first_name")).Id);
            Assert.NotNull(brain.Get("'Mary Ann Lee'"));
        }

        [Fact]
        public void ExistingPersonIsKeptWhenNoErrorIsWanted() {
            // Sam Smith already exists in the data. With false the call still returns true, but it
            // adds nothing, so 'Sammy' is never created.
            Assert.True(AddEntity.AddPerson(brain, "Sam", "Smith", "Sammy", "", "", false));
            Assert.Null(brain.Get("'Sammy'"));
        }

        [Fact]
        public void CoupleWithOneSurnameIsNamedOnce() {
            // With one shared surname the id is "JohnAndMarySmith" and the full name puts the wife
            // first, "Mary and John Smith", while to_string is "John and Mary".
            Assert.True(AddEntity.AddMarriedCouple(brain, "John", "Smith", "Mary", "Smith", "the Smiths", "", "", true));
            var couple = brain.Get("JohnAndMarySmith");
            Assert.True(couple.IsA(brain.Get("married_couple")));
            Assert.NotNull(brain.Get("JohnSmith"));
            Assert.NotNull(brain.Get("MarySmith"));
            Assert.NotNull(brain.Get("'Mary and John Smith'"));
            Assert.Equal("'John and Mary'", couple.Get(brain.Get("to_string")).Id);
            Assert.True(brain.Get("'the Smiths'").IsA(couple));
        }

        [Fact]
        public void CoupleWithTwoSurnamesKeepsBoth() {
            // With two surnames both stay in the id, "JohnSmithAndMaryJones", and in the name
            // "Mary Jones and John Smith".
            Assert.True(AddEntity.AddMarriedCouple(brain, "John", "Smith", "Mary", "Jones", "", "", "", true));
            Assert.True(brain.Get("JohnSmithAndMaryJones").IsA(brain.Get("married_couple")));
            Assert.NotNull(brain.Get("'Mary Jones and John Smith'"));
            // Adding the same couple again with false returns true instead of failing.
            Assert.True(AddEntity.AddMarriedCouple(brain, "John", "Smith", "Mary", "Jones", "", "", "", false));
        }
    }
}
