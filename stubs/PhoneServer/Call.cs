// Stand-in for the cloud phone services: one call of a user, kept in memory.
namespace PhoneServer
{
    public class Call
    {
        public string Id { get; set; }

        public string User { get; set; }

        public string Personality { get; set; }

        public string State { get; set; }

        public string Number { get; set; }

        public string Name { get; set; }

        public string Own { get; set; }
    }
}
