/*
 * Supplies the single shared local-data client for the entertainment category, reporting category
 * "E" and API version "v2". Callers reach it through Instance, then call Initialize with an SDK
 * configuration. Initialize runs the base setup and, when the configuration asks for it, attaches
 * a data factory keyed by the category over the configured local storage.
 */
using Vrc.Platform.Common;
using Vrc.Platform.Management;

namespace Vrc.Platform.Entertainment
{
    public class OfflineClient : OfflineBaseClient
    {
        #region Static Fields
        /// <summary>
        /// Singleton 인스턴스
        /// </summary>
        private static OfflineClient mInstance = null;

        #endregion

        #region Instance Property Get

        /// <summary>
        /// OfflineClient 인스턴스
        /// </summary>
        public static OfflineClient Instance
        {
            get
            {
                // The instance is created on first access and reused on every later call.
                if (mInstance == null)
                    mInstance = new OfflineClient();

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
            base.Initialize(cfg);

            // When UseDataFactory is false, no factory is fetched and _dataFactory is not assigned
            // here.
            if (_Config.UseDataFactory)
            {
                _dataFactory = DataFactory.GetInstance(Category);
                _dataFactory.Initialize(_Config.LocalStorage);
            }
        }
        #endregion
    }
}
