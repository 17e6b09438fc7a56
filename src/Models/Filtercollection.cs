/*
 * Alertfilter pairs a list of filter collections with a list of subscribed collections. The two
 * item classes have the same shape, and each is built with a name, an instance id and an instance
 * number. Destination is not part of either constructor and stays null until it is assigned
 * separately.
 */
using System.Collections.Generic;

namespace MelsaNix.Models
{
    public class Alertfilter
    {
        /// <summary>
        /// Both lists are null until they are assigned.
        /// </summary>
        public List<Filtercollection> filtercollections { get; set; }
        public List<Subsribedcollection> subsribedcollections { get; set; }
    }

    public class Filtercollection
    {
        public string CollectionName { get; set; }
        public string InstanceID { get; set; }
        public int InstanceNumber { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// The only constructor, so every instance must be given all three values up front.
        /// </summary>
        public Filtercollection(string collectionName, string instanceID, int instanceNumber)
        {
            CollectionName = collectionName;
            InstanceID = instanceID;
            InstanceNumber = instanceNumber;
        }
    }

    public class Subsribedcollection
    {
        public string CollectionName { get; set; }
        public string InstanceID { get; set; }
        public int InstanceNumber { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// Same as the filter constructor: Destination is left unset here.
        /// </summary>
        public Subsribedcollection(string collectionName, string instanceID, int instanceNumber)
        {
            CollectionName = collectionName;
            InstanceID = instanceID;
            InstanceNumber = instanceNumber;
        }
    }
}
