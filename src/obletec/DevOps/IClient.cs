// The maker's DevOps client contract (not served by any registry).
namespace obletec.DevOps
{
    public interface IClient
    {
        string CommitId { get; }
        Guid ProjectId { get; }
        Uri DevOpsHostUrl { get; }
    }
}
