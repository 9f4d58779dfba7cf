/*
 * Writes the icon sprite of each StatusPreset found in memory to its own PNG in a folder under the
 * BepInEx root, then logs how many were written. Encode turns one sprite into PNG bytes by
 * blitting its whole texture and reading back only the sprite's rectangle.
 */
using System;
using System.IO;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace CreatureDiscomforts.Survey;

    /// <summary>Saves every status preset's icon as a PNG under the BepInEx folder.</summary>
    public static class IconDump
    {
        public static void Run()
        {
            var dir = Path.Combine(BepInEx.Paths.BepInExRootPath, "CreatureDiscomforts-icons");
            Directory.CreateDirectory(dir);
            var written = 0;
            foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(Il2CppType.Of<StatusPreset>()))
            {
                var sp = o.TryCast<StatusPreset>();
                // Objects that fail the cast and presets without an icon are skipped and not
                // counted.
                if (sp?.icon == null)
                {
                    continue;
                }

                // A failure on one icon is logged and the loop goes on; two presets with the same
                // name write the same file, the later one overwriting.
                try
                {
                    File.WriteAllBytes(Path.Combine(dir, sp.name + ".png"), Encode(sp.icon));
                    written++;
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning($"[status] icon {sp.name}: {ex.Message}");
                }
            }

            Plugin.Log.LogInfo($"[status] {written} status icons written to {dir}");
        }

        /// <summary>Read through a render texture so disabled readback sources still work.</summary>
        private static byte[] Encode(Sprite sprite)
        {
            var tex = sprite.texture;
            var r = sprite.textureRect;
            var rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
            var prev = RenderTexture.active;
            Texture2D? copy = null;
            try
            {
                Graphics.Blit(tex, rt);
                RenderTexture.active = rt;
                copy = new Texture2D((int)r.width, (int)r.height, TextureFormat.RGBA32, false);
                // ReadPixels reads from the active render texture, copying rectangle r to the new
                // texture's origin.
                copy.ReadPixels(r, 0, 0);
                copy.Apply();
                return ImageConversion.EncodeToPNG(copy);
            }
            finally
            {
                // Runs even when reading or encoding throws, so the previous active target is
                // always restored and the temporary released.
                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(rt);
                // The copy is a native texture too, needed only until its PNG bytes are made.
                if (copy != null) UnityEngine.Object.Destroy(copy);
            }
        }
    }
