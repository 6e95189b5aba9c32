// Stand-in for gc.exe, SAPI's grammar compiler: "gc /o <out> <in>" checks that the grammar text is
// well-formed XML made of the elements Grace's GrammarBuilder writes and writes it to <out>. A
// fault goes to standard error with exit code 1.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

static class Program {
    static int Main(string[] args) {
        try {
            if (args.Length != 3 || args[0] != "/o") {
                throw new Exception("Usage: gc /o <out> <in>");
            }
            var text = File.ReadAllText(args[2]);
            var root = XDocument.Parse(text).Root;
            var rules = root.Elements().Select(rule => (string)rule.Attribute("NAME")).ToList();
            if (root.Name != "GRAMMAR" || root.Elements().Any(rule => rule.Name != "RULE") || rules.Contains(null)) {
                throw new Exception("A grammar is a GRAMMAR element of RULE elements with a NAME.");
            }
            var duplicate = rules.GroupBy(name => name).FirstOrDefault(group => group.Count() > 1);
            if (duplicate != null) {
                throw new Exception("The rule '" + duplicate.Key + "' is defined twice.");
            }
            foreach (var element in root.Elements().SelectMany(rule => rule.Descendants())) {
                var name = element.Name.LocalName;
                if (name != "P" && name != "L" && name != "O" && name != "RULEREF") {
                    throw new Exception("Unknown element <" + name + ">.");
                }
                if (name == "RULEREF" && !rules.Contains((string)element.Attribute("NAME"))) {
                    throw new Exception("The rule '" + (string)element.Attribute("NAME") + "' is not defined.");
                }
            }
            File.WriteAllText(args[1], text);
            return 0;
        } catch (Exception e) {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
