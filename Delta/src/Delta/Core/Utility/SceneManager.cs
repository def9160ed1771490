using UnityEngine;

namespace Delta.Core.Utility
{
    /// <summary>
    /// シーン遷移の管理クラス
    /// Keeps which of the app's scenes is current and loads the next one through the engine's
    /// scene loading. It survives scene loads, so CurrentScene stays known across them.
    /// </summary>
    public class SceneManager : SingletonMonoBehaviour<SceneManager>
    {
        /// <summary>
        /// The app's scenes, named as the engine's scene files. Normerel_Boot is the scene the app
        /// starts in (the one holding AppStarter).
        /// </summary>
        public enum SceneName
        {
            Normerel_Boot,
            Normerel_Title,
            Normerel_Main,
            Normerel_WorldCheck,
        }

        /// <summary>スタート画面のシーン</summary>
        private const SceneName StartScene = SceneName.Normerel_Title;

        private SceneName currentScene = SceneName.Normerel_Boot;

        /// <summary>現在のシーン</summary>
        public SceneName CurrentScene { get { return currentScene; } }

        protected override void Awake()
        {
            if (CheckInstance())
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        /// <summary>
        /// 現在のシーンの初期化
        /// Takes the current scene from the engine's active scene; a scene that is not one of
        /// SceneName counts as the boot scene.
        /// </summary>
        public void CurrentSceneInitialize()
        {
            string activeName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            SceneName scene;
            if (!System.Enum.TryParse(activeName, out scene))
            {
                scene = SceneName.Normerel_Boot;
            }
            currentScene = scene;
        }

        /// <summary>
        /// 次のシーンへ
        /// The boot scene leads to the start screen. On the start screen it stays: the title's own
        /// code (its start button, its link check) moves on from there, so a version check that
        /// comes back there (a link's, AppStarter.cs:411) loads nothing.
        /// </summary>
        public void NextScene()
        {
            switch (currentScene)
            {
                case SceneName.Normerel_Boot:
                    ChangeScene(StartScene);
                    break;
                case SceneName.Normerel_Title:
                    break;
                default:
                    Debug.LogWarning(string.Format("SceneManager: no scene follows {0}", currentScene));
                    break;
            }
        }

        /// <summary>
        /// スタート画面へ戻る
        /// </summary>
        public void ChangeStartScene()
        {
            ChangeScene(StartScene);
        }

        /// <summary>
        /// 指定シーンへ遷移する
        /// </summary>
        public void ChangeScene(SceneName sceneName)
        {
            currentScene = sceneName;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName.ToString());
        }

        /// <summary>
        /// ワールドチェックシーンかどうか
        /// </summary>
        public bool IsWorldCheckScene()
        {
            return currentScene == SceneName.Normerel_WorldCheck;
        }

        /// <summary>
        /// オブジェクトが含まれるシーン名。null の場合は null
        /// </summary>
        public string GetSceneContainObject(GameObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            return obj.scene.name;
        }
    }
}
