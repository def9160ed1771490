using Vrc.Platform.Common;

namespace Vrc.Platform.Entertainment
{
    /// <summary>
    /// Entertainment client that hands work to the local and server clients through the two
    /// required overrides.
    /// </summary>
    public class CommonClient : CommonBaseClient
    {
        #region Static Fields

        /// <summary>
        /// Singleton 인스턴스
        /// </summary>
        private static CommonClient mInstance = null;

        #endregion

        #region Instance Property Get

        /// <summary>
        /// CommonClient 인스턴스
        /// </summary>
        public static CommonClient Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new CommonClient();

                return mInstance;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// 로컬 데이터를 다루는 클라이언트 인스턴스 (override 필수)
        /// </summary>
        protected internal override OfflineBaseClient OfflineBaseClient
        {
            get
            {
                // Returns the shared singleton, so the local client state is the same object used
                // everywhere.
                return OfflineClient.Instance;
            }
        }

        /// <summary>
        /// VRC API 서버 데이터를 다루는 클라이언트 인스턴스 (override 필수)
        /// </summary>
        protected internal override OnlineBaseClient OnlineBaseClient
        {
            get
            {
                return OnlineClient.Instance;
            }
        }
        #endregion
    }
}
