/*
 * Fetches a file record and its contents from two backends that a subclass supplies: an offline
 * client is tried first, and an online client is the fallback. Initialize must run before either
 * lookup so that the stored config reaches both backends. GetVrcFile stamps each response with
 * "OFFLINE" or "ONLINE", and callers pass that stamp back to GetContents to reach the same
 * backend.
 */
namespace Vrc.Platform.Common
{
    using Vrc.Platform.Data.Model;

    public abstract class CommonBaseClient
    {
        protected internal abstract OfflineBaseClient OfflineBaseClient { get; }

        protected internal abstract OnlineBaseClient OnlineBaseClient { get; }

        public SDKConfig Config { get; private set; }

        protected CommonBaseClient()
        {
        }

        public void Initialize(SDKConfig cfg)
        {
            this.Config = cfg;
            this.OfflineBaseClient.Initialize(cfg);
            this.OnlineBaseClient.Initialize(cfg);
        }

        public Response GetVrcFile(string vrcId, string password, string relationId = "")
        {
            Response vrcFile = this.OfflineBaseClient.GetVrcFile(vrcId, password, relationId);
            // Only OK and Completed count as an offline hit. Any other offline status falls
            // through to the online client, and its response is returned whatever its status.
            if ((vrcFile.Status == StatusCode.OK) || (vrcFile.Status == StatusCode.Completed))
            {
                vrcFile.ServiceId = "OFFLINE";
                return vrcFile;
            }
            vrcFile = this.OnlineBaseClient.GetVrcFile(vrcId, password, relationId);
            vrcFile.ServiceId = "ONLINE";
            return vrcFile;
        }

        public Response GetContents(string serviceId, string vrcId, string password, string vrcFileName, string relationId)
        {
            if (serviceId == "OFFLINE")
            {
                Response contents = this.OfflineBaseClient.GetContents(vrcId, password, vrcFileName, relationId);
                contents.ServiceId = "OFFLINE";
                return contents;
            }
            if (serviceId == "ONLINE")
            {
                Response response2 = this.OnlineBaseClient.GetContents(vrcId, password, vrcFileName, relationId);
                response2.ServiceId = "ONLINE";
                return response2;
            }
            // The match is exact and case-sensitive, so "online", an empty string or null all end
            // here.
            return new Response { Status = StatusCode.ParameterError, Error = "SERVICEID_NOT_EXISTS" };
        }
    }
}
