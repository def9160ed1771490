/*
 * Keeps loaded shaders in a static map keyed by shader name, and triggers a warmup once any are
 * held.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アバター用のシェーダーを読み込んだまま持っておき、まとめて準備(ウォームアップ)する
    /// </summary>
    public static class ShaderCache
    {
        private static readonly Dictionary<string, Shader> shaders_ = new Dictionary<string, Shader>();

        /// <summary>
        /// シェーダーを持つ(同じ名前は入れ替える)
        /// </summary>
        public static void AddShader(Shader shader)
        {
            if (shader != null)
            {
                shaders_[shader.name] = shader;
            }
        }

        /// <summary>
        /// 持っているシェーダーを準備する
        /// </summary>
        public static void WarmupShader()
        {
            if (shaders_.Count > 0)
            {
                // WarmupAllShaders works on every shader currently loaded, not only those held
                // here; the map only decides whether it is called.
                Shader.WarmupAllShaders();
            }
        }
    }
}
