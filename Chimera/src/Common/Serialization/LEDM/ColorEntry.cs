/*
 * Holds one color entry of scanner capabilities: a color type and the formats, image transforms
 * and gray renderings listed for it. ScanCaps.ColorEntries carries an array of these entries,
 * which XML serialization fills through the public setters.
 */
namespace Chimera.Common.Serialization.LEDM {
    public class ColorEntry {
        
        private ColorType colorTypeField;
        
        /// <summary>
        /// Stays null until set. The setters neither copy nor check the arrays, so the caller
        /// shares each array it passes in.
        /// </summary>
        private Format[] formatsField;
        
        private ImageTransform[] imageTransformsField;
        
        private GrayRendering[] grayRenderingsField;
        
        public ColorType ColorType {
            get {
                return this.colorTypeField;
            }
            set {
                this.colorTypeField = value;
            }
        }
        
        public Format[] Formats {
            get {
                return this.formatsField;
            }
            set {
                this.formatsField = value;
            }
        }
        
        public ImageTransform[] ImageTransforms {
            get {
                return this.imageTransformsField;
            }
            set {
                this.imageTransformsField = value;
            }
        }
        
        public GrayRendering[] GrayRenderings {
            get {
                return this.grayRenderingsField;
            }
            set {
                this.grayRenderingsField = value;
            }
        }
    }
}
