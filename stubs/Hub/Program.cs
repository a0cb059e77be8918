// Stand-in for an NMDC hub: placeholder until the hub stand-in is written.
namespace HubStandIn { static class Program { static void Main() { } } }
