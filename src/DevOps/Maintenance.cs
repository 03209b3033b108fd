/*
 * Supplies the fixed commit id, project id and host address that the DevOps client interface
 * reads.
 */
namespace obletec.Pdf.Common.DevOps
{
    public class Maintenance : obletec.DevOps.IClient
    {
        public string CommitId => "d612efc24ea3e0138f05939b7e0035f9a3c95258";

        public Guid ProjectId => new Guid("00000000-0000-0000-0000-000000000000");

        public Uri DevOpsHostUrl => new Uri("https://dev.azure.com/365obletec/");
    }
}
