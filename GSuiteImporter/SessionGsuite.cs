/*
 * Process-wide list of entries, each a key and a JSON value, backing EFDataStore; it stays null
 * until an EFDataStore is constructed.
 */
using System.Collections.Generic;

namespace GSuiteImporter
{
    public static class SessionGsuite
    {
        public static List<Item> Credentials { get; set; }
    }
    public class Item
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
