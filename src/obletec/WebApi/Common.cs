// The maker's web API base model (not served by any registry): only the members the library uses.
namespace obletec.WebApi.BaseModel.Common.v2
{
    public class File
    {
        public byte[] Data { get; set; }
        public string Mime { get; set; }
    }

    /// <summary>Marks a result that the web API returns.</summary>
    public interface IResponse
    {
    }
}
