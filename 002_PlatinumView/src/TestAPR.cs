/*
 * Pairs one APR with an APRProtocol; both start as null.
 */
namespace PlatinumView
{
    public class TestAPR
    {
        public APR geneAPR;
        public APRProtocol protocol;
    }
}
