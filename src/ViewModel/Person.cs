/*
 * Shape of a user record streamed from the database's Users node.
 */
using System;

namespace WooTalk.ViewModel
{
    public class Person
    {
        public string Name { get; set; }
        public string Gender { get; set; }
        public string Status { get; set; }

        public Guid Id { get; set; }
    }
}
