/*
 * Tests the resource store through xUnit facts. Each fact opens a new folder with open, which
 * registers the same two resource types, three properties and two link types. It builds resources
 * with create and checks live lists, links and stored data by reading names back through names.
 * Only one store may be open at a time: opening a second folder throws, and so does getting the
 * manager with none open. Facts that reopen their folder therefore close the store and clear the
 * field first, so Dispose, which xUnit calls after each fact, skips the close.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Database;
using Resources;
using Xunit;

namespace Tests.Database
{
    // The resources are one open store per process (Toolbox.Instance): every test opens its own folder and closes it.
    public class ResourceStoreTests : IDisposable
    {
        /// <summary>
        /// The store open for the current fact, or null once a fact has closed it, which Dispose
        /// checks before closing.
        /// </summary>
        private ResourceStore store;
        /// <summary>
        /// Ids returned by the registrations in open, reassigned on each open, for the calls that
        /// take a property or link id instead of a name.
        /// </summary>
        private int nameId, ageId, friendId;

        /// <summary>
        /// Opens dir and registers the schema every fact uses. The second argument of
        /// RegisterResourceType names the property that gives DisplayName, as the first fact
        /// checks. Friend is undirected and Owner is directed. The method is called again on the
        /// same folder to reopen it after Close.
        /// </summary>
        private ResourceStore open(string dir)
        {
            store = ResourceStore.Open(dir);
            store.RegisterResourceType("Person", "Name");
            store.RegisterResourceType("Pet", "Name");
            nameId = store.RegisterProperty("Name", PropertyType.String);
            ageId = store.RegisterProperty("Age", PropertyType.Int);
            store.RegisterProperty("Born", PropertyType.DateTime);
            friendId = store.RegisterLinkType("Friend", LinkTypeFlags.None, ResourceFlags.None);
            store.RegisterLinkType("Owner", LinkTypeFlags.Directed, ResourceFlags.None);
            return store;
        }

        /// <summary>
        /// xUnit makes a new instance for each fact and disposes it afterwards, so this closes only
        /// the store of that one fact.
        /// </summary>
        public void Dispose()
        {
            if (store != null)
            {
                store.Close();
            }
        }

        /// <summary>
        /// Creates a resource with Name and Age and returns the record, which stays usable for
        /// later property changes, links and Delete.
        /// </summary>
        private IStorageRecord create(string type, string name, int age)
        {
            IStorageRecord record = store.CreateResource(type);
            record.SetProperty("Name", name);
            record.SetProperty("Age", age);
            // Releasing the creator's reference is what lets the resource join live lists; the
            // second fact shows that a resource still held by its creator is not counted.
            record.ReleaseReference();
            return record;
        }

        /// <summary>
        /// Enumerates the list in its current order, so comparing with an expected list checks
        /// order as well as members.
        /// </summary>
        private static List<string> names(ILinkQuery list)
        {
            var result = new List<string>();
            foreach (IStorageRecord record in list)
            {
                result.Add(record.GetString("Name"));
            }
            return result;
        }

        [Fact]
        public void KeepsResourcesWithTypedPropertiesAndLinksAcrossReopen()
        {
            string dir = TestSetup.NewFolder("res");
            open(dir);
            IStorageRecord ann = create("Person", "Ann", 30);
            // Born is set after create released the record, so changes after release are stored
            // too.
            ann.SetProperty("Born", new DateTime(1990, 5, 1));
            IStorageRecord bob = create("Person", "Bob", 25);
            IStorageRecord rex = create("Pet", "Rex", 3);
            ann.AddLink("Friend", bob);
            rex.AddLink("Owner", ann);
            // The age changes from 30 to 31 after creation, so the reopened store must return the
            // later value.
            ann.SetProperty("Age", 31);
            Assert.Equal("Ann", ann.DisplayName);
            Assert.Equal("Person", ann.TypeName);
            // Only the id is carried across the reopen; records from the first session are not
            // reused.
            int annId = ann.Id;
            // The store is closed before reopening, and the field is cleared so that Dispose does
            // not close it again.
            store.Close();
            store = null;

            open(dir);
            ann = store.GetResourceFromID(annId);
            Assert.Equal("Ann", ann.GetString("Name"));
            Assert.Equal(31, ann.GetInt("Age"));
            Assert.Equal(new DateTime(1990, 5, 1), ann.GetDateTime("Born"));
            Assert.Equal("Ann", ann.DisplayName);
            // An undirected link is seen from both ends; a directed one goes from source to target.
            Assert.Equal(new List<string> { "Bob" }, names(ann.QueryLinks("Person", "Friend")));
            bob = ann.GetLink("Friend");
            Assert.Equal("Bob", bob.GetString("Name"));
            Assert.True(bob.HasLink("Friend", ann));
            // Incoming Owner links on Ann are those whose directed link points at her, which here
            // is only Rex's.
            rex = ann.QueryIncomingLinks("Pet", "Owner")[0];
            Assert.Equal("Rex", rex.GetString("Name"));
            Assert.Equal(annId, rex.GetLink("Owner").Id);
            // Rex holds the outgoing Owner link and nothing points at him, so his incoming list is
            // empty.
            Assert.Equal(0, rex.QueryIncomingLinks(null, "Owner").GetResourceCount());
            Assert.Equal(new List<string> { "Ann" }, names(store.FindResourcesLive("Person", ageId, 31)));
            // Rex is a Pet, so only the two Person resources are listed.
            Assert.Equal(new List<string> { "Ann", "Bob" }, names(store.GetAllResourcesLive("Person")));
        }

        [Fact]
        public void KeepsListsByTypeAndByValueCurrent()
        {
            open(TestSetup.NewFolder("res"));
            IStorageRecord ann = create("Person", "Ann", 30);
            create("Pet", "Rex", 30);
            ILinkQuery people = store.GetAllResourcesLive("Person");
            ILinkQuery thirty = store.FindResourcesLive("Person", ageId, 30);
            // The two-value form is a range; later Ann at 29 joins it, so 29 is inside.
            ILinkQuery twenties = store.FindResourcesLive("Person", ageId, 20, 29);
            // A null type means any resource type, so Rex the Pet is listed along with Ann.
            ILinkQuery named = store.FindResourcesWithPropLive(null, nameId);
            // Text compares ignoring case, as in the store.
            ILinkQuery annList = store.FindResourcesLive(null, nameId, "ann");
            ILinkQuery bobList = store.FindResourcesLive("Person", nameId, "BOB");
            // A text range: Bob stays out because "bob" sorts after the upper bound "b".
            ILinkQuery aToB = store.FindResourcesLive("Person", nameId, "a", "b");
            Assert.Equal(new List<string> { "Ann" }, names(people));
            Assert.Equal(new List<string> { "Ann" }, names(thirty));
            Assert.Empty(names(twenties));
            Assert.Equal(new List<string> { "Ann", "Rex" }, names(named));
            Assert.Equal(new List<string> { "Ann" }, names(annList));
            Assert.Equal(new List<string> { "Ann" }, names(aToB));

            // A new resource joins the lists it matches once its creator releases it.
            IStorageRecord bob = store.CreateResource("Person");
            bob.SetProperty("Name", "Bob");
            bob.SetProperty("Age", 25);
            // Still one: Bob is held by its creator and is not yet in the list.
            Assert.Equal(1, people.GetResourceCount());
            bob.ReleaseReference();
            Assert.Equal(new List<string> { "Ann", "Bob" }, names(people));
            Assert.Equal(new List<string> { "Bob" }, names(twenties));
            Assert.Equal(new List<string> { "Bob" }, names(bobList));
            Assert.Equal(new List<string> { "Ann" }, names(aToB));
            // Ann, Rex and Bob now all have Name.
            Assert.Equal(3, named.GetResourceCount());

            // A change of value moves it between the lists; a change of another property does not.
            ann.SetProperty("Age", 29);
            Assert.Empty(names(thirty));
            // Ann is added after Bob, who was already in the unsorted list.
            Assert.Equal(new List<string> { "Bob", "Ann" }, names(twenties));
            // Setting by property id updates the lists the same way as setting by name.
            bob.SetProperty(ageId, 30);
            Assert.Equal(new List<string> { "Bob" }, names(thirty));
            Assert.Equal(new List<string> { "Ann" }, names(twenties));
            ann.RemoveProperty("Age");
            Assert.Empty(names(twenties));
            Assert.Equal(new List<string> { "Ann" }, names(annList));

            // A deleted resource leaves every list.
            ann.Delete();
            Assert.Equal(new List<string> { "Bob" }, names(people));
            Assert.Empty(names(annList));
            Assert.Empty(names(aToB));
            // Ann is gone, so two named resources remain: Rex and Bob.
            Assert.Equal(2, named.GetResourceCount());
            // The record object outlives the deletion, but changing it throws.
            Assert.Throws<DeletedResourceException>(() => ann.SetProperty("Age", 1));
        }

        [Fact]
        public void KeepsSortedListsInOrder()
        {
            open(TestSetup.NewFolder("res"));
            IStorageRecord ann = create("Person", "Ann", 30);
            create("Person", "Bob", 20);
            ILinkQuery byAge = store.GetAllResourcesLive("Person");
            // Sorting by Age ascending (true) reorders at once: Bob at 20 comes before Ann at 30.
            byAge.SortBy("Age", true);
            Assert.Equal(new List<string> { "Bob", "Ann" }, names(byAge));
            create("Person", "Cid", 25);
            // Cid at 25 is put between them rather than at the end.
            Assert.Equal(new List<string> { "Bob", "Cid", "Ann" }, names(byAge));
            // Ann's new age of 10 moves her to the front.
            ann.SetProperty("Age", 10);
            Assert.Equal(new List<string> { "Ann", "Bob", "Cid" }, names(byAge));
            // false sorts descending, so the names run Cid, Bob, Ann.
            byAge.SortBy("Name", false);
            Assert.Equal(new List<string> { "Cid", "Bob", "Ann" }, names(byAge));
            Assert.Equal("Name", byAge.GetSortDescription());
        }

        [Fact]
        public void KeepsLinkedListsCurrent()
        {
            open(TestSetup.NewFolder("res"));
            IStorageRecord ann = create("Person", "Ann", 30);
            IStorageRecord bob = create("Person", "Bob", 25);
            IStorageRecord cid = create("Person", "Cid", 40);
            IStorageRecord rex = create("Pet", "Rex", 3);
            // The cast picks the overload that takes a type name, and null there means any type.
            ILinkQuery annFriends = ann.QueryReverseLinks((string)null, "Friend");
            ILinkQuery bobFriends = bob.QueryReverseLinks("Person", "Friend");
            ILinkQuery annPets = ann.QueryIncomingReverseLinks("Pet", "Owner");
            // A link type id used as a property lists resources that hold any Friend link;
            // undirected links count at both ends, so Bob and Cid appear along with Ann.
            ILinkQuery withFriends = store.FindResourcesWithPropLive("Person", friendId);

            ann.AddLink("Friend", bob);
            ann.AddLink(friendId, cid);
            // SetProperty with a record on a link type adds a link from Rex to Ann, as AddLink
            // would.
            rex.SetProperty("Owner", ann);
            Assert.Equal(new List<string> { "Bob", "Cid" }, names(annFriends));
            Assert.Equal(new List<string> { "Ann" }, names(bobFriends));
            Assert.Equal(new List<string> { "Rex" }, names(annPets));
            Assert.Equal(new List<string> { "Ann", "Bob", "Cid" }, names(withFriends));

            // Either end may remove an undirected link.
            bob.RemoveLink("Friend", ann);
            Assert.Equal(new List<string> { "Cid" }, names(annFriends));
            Assert.Empty(names(bobFriends));
            // Bob loses his only Friend link and leaves the list; Ann keeps hers to Cid.
            Assert.Equal(new List<string> { "Ann", "Cid" }, names(withFriends));
            // Setting a link property replaces its links.
            IStorageRecord dot = create("Person", "Dot", 50);
            rex.SetProperty("Owner", dot);
            Assert.Empty(names(annPets));
            Assert.Equal("Dot", rex.GetLink("Owner").GetString("Name"));
            // Deleting a resource removes its links, and deletes those it holds through a CascadeDelete link.
            cid.Delete();
            Assert.Empty(names(annFriends));
            Assert.Empty(names(withFriends));
            // With her last Friend link gone, Ann no longer has the Friend property at all.
            Assert.False(ann.HasProperty("Friend"));
            // Part is registered in the middle of the fact, with CascadeDelete as its resource
            // flag.
            int partId = store.RegisterLinkType("Part", LinkTypeFlags.Directed, ResourceFlags.CascadeDelete);
            IStorageRecord tail = create("Pet", "Tail", 1);
            rex.AddLink(partId, tail);
            rex.Delete();
            // Rex and Tail are both gone, so no Pet remains.
            Assert.Empty(names(store.GetAllResourcesLive("Pet")));
            // Rex's Owner link to Dot went away with him.
            Assert.Empty(names(dot.QueryIncomingLinks(null, "Owner")));
        }

        [Fact]
        public void KeepsIntersectAndExceptListsCurrent()
        {
            open(TestSetup.NewFolder("res"));
            IStorageRecord ann = create("Person", "Ann", 30);
            create("Person", "Bob", 25);
            ILinkQuery all = store.GetAllResourcesLive("Person");
            ILinkQuery thirty = store.FindResourcesLive("Person", ageId, 30);
            // The combined list also follows later changes. all2 and thirty2 are separate lists,
            // so the except list has its own inputs.
            ILinkQuery both = all.IntersectWith(thirty);
            ILinkQuery all2 = store.GetAllResourcesLive("Person");
            ILinkQuery thirty2 = store.FindResourcesLive("Person", ageId, 30);
            ILinkQuery others = all2.ExceptWith(thirty2);
            Assert.Equal(new List<string> { "Ann" }, names(both));
            Assert.Equal(new List<string> { "Bob" }, names(others));

            IStorageRecord cid = create("Person", "Cid", 30);
            create("Person", "Dot", 20);
            Assert.Equal(new List<string> { "Ann", "Cid" }, names(both));
            Assert.Equal(new List<string> { "Bob", "Dot" }, names(others));
            ann.SetProperty("Age", 31);
            Assert.Equal(new List<string> { "Cid" }, names(both));
            // At 31, Ann leaves the 30 list and so enters the except list, after Dot.
            Assert.Equal(new List<string> { "Bob", "Dot", "Ann" }, names(others));
            cid.Delete();
            Assert.Empty(names(both));
            // Cid was in the 30 list, so the except list still holds Bob, Dot and Ann.
            Assert.Equal(3, others.GetResourceCount());

            // The union holds anyone aged 25 or 20; Ann joins when her age becomes 25.
            ILinkQuery either = store.FindResourcesLive("Person", ageId, 25).UnionWith(store.FindResourcesLive("Person", ageId, 20));
            Assert.Equal(new List<string> { "Bob", "Dot" }, names(either));
            ann.SetProperty("Age", 25);
            Assert.Equal(new List<string> { "Bob", "Dot", "Ann" }, names(either));
        }

        [Fact]
        public void RemovingADirectedLinkKeepsTheOppositeOne()
        {
            string dir = TestSetup.NewFolder("res");
            open(dir);
            IStorageRecord ann = create("Person", "Ann", 30);
            IStorageRecord bob = create("Person", "Bob", 25);
            // Two directed Owner links run in opposite directions between the same two resources.
            ann.AddLink("Owner", bob);
            bob.AddLink("Owner", ann);
            // Only Ann's outgoing link is removed; Bob's must survive, and still does after the
            // reopen.
            ann.RemoveLink("Owner", bob);
            Assert.False(ann.HasLink("Owner", bob));
            Assert.True(bob.HasLink("Owner", ann));
            int bobId = bob.Id;
            store.Close();
            store = null;

            open(dir);
            Assert.Equal("Ann", store.GetResourceFromID(bobId).GetLink("Owner").GetString("Name"));
        }

        [Fact]
        public void RemovingTheIncomingSideOfALinkKeepsTheOutgoingOne()
        {
            string dir = TestSetup.NewFolder("res");
            open(dir);
            // Registering Owner again returns its id. The negative of that id in RemoveProperty
            // refers to the incoming side, as the checks after the reopen show.
            int ownerId = store.RegisterLinkType("Owner", LinkTypeFlags.Directed, ResourceFlags.None);
            IStorageRecord ann = create("Person", "Ann", 30);
            IStorageRecord rex = create("Pet", "Rex", 3);
            IStorageRecord tom = create("Pet", "Tom", 2);
            rex.AddLink("Owner", ann);
            ann.AddLink("Owner", tom);
            // Ann's incoming Owner link, the one from Rex, is removed, and her outgoing link to
            // Tom is kept.
            ann.RemoveProperty(-ownerId);
            int annId = ann.Id, rexId = rex.Id;
            store.Close();
            store = null;

            open(dir);
            ann = store.GetResourceFromID(annId);
            Assert.Equal("Tom", ann.GetLink("Owner").GetString("Name"));
            Assert.Equal(0, ann.QueryIncomingLinks(null, "Owner").GetResourceCount());
            // The removed link was Rex's outgoing one, so Rex has no Owner left.
            Assert.False(store.GetResourceFromID(rexId).HasProperty("Owner"));
        }

        [Fact]
        public void RejectsBadTypesNamesAndValues()
        {
            // No store is open yet, so getting the manager throws.
            Assert.Throws<ResourceException>(() => ResourceStore.GetResourceManager());
            open(TestSetup.NewFolder("res"));
            // A second Open while one store is open throws.
            Assert.Throws<ResourceException>(() => ResourceStore.Open(TestSetup.NewFolder("res")));
            Assert.Throws<ResourceException>(() => store.CreateResource("Planet"));
            Assert.Throws<ResourceException>(() => store.RegisterProperty("Age", PropertyType.String));
            Assert.Throws<ResourceException>(() => store.RegisterProperty("Alive", PropertyType.Bool));
            // Registering Age again with the same type returns the existing id rather than
            // throwing.
            Assert.Equal(ageId, store.RegisterProperty("Age", PropertyType.Int));
            IStorageRecord ann = create("Person", "Ann", 30);
            Assert.Throws<ResourceException>(() => ann.SetProperty("Age", "thirty"));
            // Town was never registered as a property.
            Assert.Throws<ResourceException>(() => ann.SetProperty("Town", "Rome"));
            Assert.Throws<ResourceException>(() => ann.GetString("Age"));
            // GetLink on a property that is not a link type throws.
            Assert.Throws<ResourceException>(() => ann.GetLink("Age"));
            // Friend is undirected, so asking for its directed links throws.
            Assert.Throws<ResourceException>(() => ann.QueryDirectedLinks(null, "Friend"));
            // A list refused for a value of the wrong type does not follow later changes.
            Assert.Throws<ResourceException>(() => store.FindResourcesLive("Person", ageId, "a", "b"));
            ann.SetProperty("Age", 31);
            // No resource has id 999 in this new store.
            Assert.Throws<InvalidResourceIdException>(() => store.GetResourceFromID(999));
            ann.Delete();
            // create runs before AddLink, so the throw comes from the deleted Ann and not from
            // Bob.
            Assert.Throws<DeletedResourceException>(() => ann.AddLink("Friend", create("Person", "Bob", 25)));
        }
    }
}
