/*
 * Supplies the single shared server-side client for the entertainment category, mirroring the
 * local client: it reports category "E" and API version "v2", is reached through Instance, and on
 * Initialize runs the base setup before optionally attaching a data factory. The factory is looked
 * up by Category, so both clients ask DataFactory for the "E" instance.
 */
using Vrc.Platform.Common;
using Vrc.Platform.Data.Model;
using Vrc.Platform.Management;

namespace Vrc.Platform.Entertainment
{
    public class OnlineClient : OnlineBaseClient
    {
        #region Static Fields
        /// <summary>
        /// Singleton 인스턴스
        /// </summary>
        private static OnlineClient mInstance = null;

        #endregion

        #region Instance Property Get

        /// <summary>
        /// OnlineClient 인스턴스
        /// </summary>
        public static OnlineClient Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new OnlineClient();

                return mInstance;
            }
        }

        #endregion

        #region Fields
        /// <summary>
        /// VRC Platform Entertainment Category
        /// </summary>
        public override string Category
        {
            get
            {
                return "E";
            }
        }

        /// <summary>
        /// VRC Platform Common API Ver.
        /// </summary>
        public override string APIVer
        {
            get
            {
                return "v2";
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Module 사용하기 전에 초기 설정을 진행한다.
        /// </summary>
        public override void Initialize(SDKConfig cfg)
        {
            // Base setup runs first; the config flag and local storage are read from _Config only
            // after it returns.
            base.Initialize(cfg);

            if (_Config.UseDataFactory)
            {
                _dataFactory = DataFactory.GetInstance(Category);
                _dataFactory.Initialize(_Config.LocalStorage);
            }
        }
        #endregion
    }
}
