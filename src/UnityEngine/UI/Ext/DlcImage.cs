/*
 * An Image that sets its override sprite in Awake. It loads the sprite from imagePath and
 * spriteName when the device quality is at least availableSetting, and uses the placeholder
 * otherwise. loadAction is static and can be replaced.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Ext {
    /// <summary>
    /// 供生成包的程序记录必要参数
    /// </summary>
    public class DlcImage : Image {
        public Sprite placeholder;
        public string imagePath;
        public string spriteName;
        public common.DeviceProfiles.Quality availableSetting;

        public static System.Func<string, string, Sprite, Sprite> loadAction = DefaultLoadAction; // for overriding

        static Sprite DefaultLoadAction(string path, string spriteName, Sprite placeholder) {
            if (!string.IsNullOrEmpty(path)) {
                var sprite = Resources.Load<Sprite>(path);
                // Only a sprite whose name matches spriteName, ignoring case, is accepted. In
                // every other case the placeholder is returned.
                if (sprite != null && sprite.name.ToLower() == spriteName.ToLower()) {
                    return sprite;
                }
            }
            return placeholder;
        }

        protected override void Awake() {
            base.Awake();
            if (common.DeviceProfiles.quality >= availableSetting) {
                base.overrideSprite = loadAction(imagePath, spriteName, placeholder);
            } else {
                base.overrideSprite = placeholder;
            }
        }
    }
}
