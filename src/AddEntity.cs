/*
 * Creates person and married-couple entities in a Brain knowledge store. Each entity gets an id
 * built from its names, quoted name words, an is-a link to the person or married_couple entity,
 * and up to three extra quoted aliases. AddMarriedCouple checks its four names, calls AddPerson
 * for each partner with errorIfExists off so existing people are accepted, then builds the couple
 * entity the same way. Both methods report empty input or duplicates in a message box and return
 * false. A true return means the entity now exists, whether it was just created or was already
 * there.
 */
using System.Windows.Forms;
using Plato.Core;

namespace Grace {
    public static class AddEntity {
        public static bool AddPerson(Brain brain, string fname, string lname, string other1, string other2, string other3, bool errorIfExists) {
            // An empty first or last name stops the method before anything is written to the
            // brain; only the empty string is checked, so a name made of spaces passes.
            if (fname == "") {
                MessageBox.Show("Please specify a first name.");
                return false;
            }

            if (lname == "") {
                MessageBox.Show("Please specify a last name.");
                return false;
            }

            // Names become word entities by wrapping them in single quotes, the form GetOrCreate
            // is given for every name and alias below.
            var fnameWord = "\'" + fname + "\'";
            var lnameWord = "\'" + lname + "\'";

            // The id drops the spaces from both names and joins them, so first name 'Ann Marie'
            // and last name 'Lee' give AnnMarieLee.
            var id = fname.Replace(" ", "") + lname.Replace(" ", "");

            // An existing id counts as success when errorIfExists is false, which lets
            // AddMarriedCouple reuse people already stored without creating them again.
            if (brain.Get(id) != null) {
                if (errorIfExists) {
                    MessageBox.Show("This person already exists.");
                    return false;
                } else {
                    return true;
                }
            }

            var fnameWordEntity = brain.GetOrCreate(fnameWord);
            var lnameWordEntity = brain.GetOrCreate(lnameWord);
            var ffnameWordEntity = brain.GetOrCreate("\'" + fname + " " + lname + "\'");

            // These lookups expect first_name and last_name entities to exist already; they are
            // not created here.
            var fnameEntity = brain.Get("first_name");
            var lnameEntity = brain.Get("last_name");

            // The is-a links are added only when missing, because the same first-name or last-name
            // word is shared by every person who has it.
            if (!fnameWordEntity.IsA(fnameEntity)) {
                brain.CreateRelationship(fnameWordEntity, brain.IsA, fnameEntity);
            }
            if (!lnameWordEntity.IsA(lnameEntity)) {
                brain.CreateRelationship(lnameWordEntity, brain.IsA, lnameEntity);
            }

            var personEntity = brain.CreateEntity(id);
                        
            // Only the full-name word and the first-name word are registered as words for the
            // person; the last-name word just keeps its is-a last_name link.
            brain.CreateWord(ffnameWordEntity, personEntity);
            brain.CreateWord(fnameWordEntity, personEntity);

            brain.CreateRelationship(personEntity, brain.IsA, brain.Get("person"));

            // Each non-empty extra name becomes a quoted word linked to the person by an is-a
            // relationship, with the word as the subject.
            if (other1 != "") {
                var other1Entity = brain.GetOrCreate("\'" + other1 + "\'");
                brain.CreateRelationship(other1Entity, brain.IsA, personEntity);
            }

            if (other2 != "") {
                var other2Entity = brain.GetOrCreate("\'" + other2 + "\'");
                brain.CreateRelationship(other2Entity, brain.IsA, personEntity);
            }

            if (other3 != "") {
                var other3Entity = brain.GetOrCreate("\'" + other3 + "\'");
                brain.CreateRelationship(other3Entity, brain.IsA, personEntity);
            }

            return true;
        }

        public static bool AddMarriedCouple(Brain brain, string husbandFName, string husbandLName,
                                     string wifeFName, string wifeLName,
                                     string other1, string other2, string other3, bool errorIfExists) {
            // verify not empty
            if (husbandFName == "") {
                MessageBox.Show("Please specify the husband's first name.");
                return false;
            }
            if (husbandLName == "") {
                MessageBox.Show("Please specify the husband's last name.");
                return false;
            }
            if (wifeFName == "") {
                MessageBox.Show("Please specify the wife's first name.");
                return false;
            }
            if (wifeLName == "") {
                MessageBox.Show("Please specify the wife's last name.");
                return false;
            }

            // add each person
            if (!AddPerson(brain, husbandFName, husbandLName, "", "", "", false)) {
                return false;
            }
            if (!AddPerson(brain, wifeFName, wifeLName, "", "", "", false)) {
                return false;
            }

            string id;
            string fullName1, fullName2;
            string firstNames;
            string firstNames2;

            // With a shared last name it appears once: Tom, Ann and Lee give id TomAndAnnLee and
            // the words 'Tom and Ann Lee' and 'Ann and Tom Lee'; otherwise Tom Ray and Ann Lee
            // give TomRayAndAnnLee.
            if (husbandLName == wifeLName) { // same last name, no need to give two
                id = husbandFName.Replace(" ", "") + "And" + wifeFName.Replace(" ", "") + husbandLName.Replace(" ", "");
                fullName1 = husbandFName + " and " + wifeFName + " " + husbandLName;
                fullName2 = wifeFName + " and " + husbandFName + " " + husbandLName;
            } else {
                id = husbandFName.Replace(" ", "") + husbandLName.Replace(" ", "") + "And"
                    + wifeFName.Replace(" ", "") + wifeLName.Replace(" ", "");
                fullName1 = husbandFName + " " + husbandLName + " and " + wifeFName + " " + wifeLName;
                fullName2 = wifeFName + " " + wifeLName + " and " + husbandFName + " " + husbandLName;
            }

            // Both name orders are built so the couple can be named with either partner first.
            firstNames = husbandFName + " and " + wifeFName;
            firstNames2 = wifeFName + " and " + husbandFName;

            // As with AddPerson, an existing couple id counts as success unless errorIfExists is
            // set.
            if (brain.Get(id) != null) {
                if (errorIfExists) {
                    MessageBox.Show("This married couple already exists.");
                    return false;
                } else {
                    return true;
                }
            }

            var fullName1Entity = brain.GetOrCreate("\'" + fullName1 + "\'");
            var fullName2Entity = brain.GetOrCreate("\'" + fullName2 + "\'");
            
            var firstNames1Entity = brain.GetOrCreate("\'" + firstNames + "\'");
            var firstNames2Entity = brain.GetOrCreate("\'" + firstNames2 + "\'");

            var marriedCoupleEntity = brain.CreateEntity(id);

            brain.CreateWord(fullName1Entity, marriedCoupleEntity);
            brain.CreateWord(fullName2Entity, marriedCoupleEntity);
            brain.CreateWord(firstNames1Entity, marriedCoupleEntity);
            brain.CreateWord(firstNames2Entity, marriedCoupleEntity);

            // The married_couple entity must already exist in the brain.
            brain.CreateRelationship(marriedCoupleEntity, brain.IsA, brain.Get("married_couple"));

            // The husband-first first-names word is stored under to_string; brain.Get(id) fetches
            // the entity created just above.
            brain.Get(id).Set("to_string", firstNames1Entity);

            // Aliases attach to the couple exactly as they do in AddPerson.
            if (other1 != "") {
                var other1Entity = brain.GetOrCreate("\'" + other1 + "\'");
                brain.CreateRelationship(other1Entity, brain.IsA, marriedCoupleEntity);
            }

            if (other2 != "") {
                var other2Entity = brain.GetOrCreate("\'" + other2 + "\'");
                brain.CreateRelationship(other2Entity, brain.IsA, marriedCoupleEntity);
            }

            if (other3 != "") {
                var other3Entity = brain.GetOrCreate("\'" + other3 + "\'");
                brain.CreateRelationship(other3Entity, brain.IsA, marriedCoupleEntity);
            }

            return true;
        }
    }
}
