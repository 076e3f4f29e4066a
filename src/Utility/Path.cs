/*
 * Builds Resources paths for CSV data and character part sprites from part type and index numbers.
 */
namespace SOLLAZO.Utility
{
    public static class Path
    {
        public static string GetCsv(string filename) => $"Csv/{filename}";

        public static string GetBase(int index) => $"Parts/Base/base{index}";

        public static string GetEyeBrow(int type) => $"Parts/EyeBrow/eyebrow{type}";

        /// <summary>
        /// Index arguments are multiplied by 20 in these names, e.g. GetEye(2, 3) returns
        /// Parts/Eyes/eye2-60 and an index of -1 gives a name ending in --20.
        /// </summary>
        public static string GetEye(int type, int index) => $"Parts/Eyes/eye{type}-{index * 20}";

        public static string GetMouse(int type) => $"Parts/Mouse/mouse{type}";

        public static string GetHairBack(int type, int index) => $"Parts/HairBack/back_hair{type}-{index * 20}";

        public static string GetHairBase(int index) => $"Parts/HairBase/hair_base-{index * 20}";

        public static string GetHairFront(int type, int index) => $"Parts/HairFront/front_hair{type}-{index * 20}";

        public static string GetHairTwin(int type, int index) => $"Parts/Twin/twin_tail{type}-{index * 20}";

        public static string GetDress(int index) => $"Parts/Dress/dress-{index * 20}";

        public static string GetRibbon(int index) => $"Parts/HukuRibbon/huku_ribbon-{index * 20}";

        /// <summary>
        /// Socks use the raw number, so -1 gives Parts/Knee/knee_socks-1.
        /// </summary>
        public static string GetSocks(int index) => $"Parts/Knee/knee_socks{index}";

        public static string GetHeadDress(int index) => $"Parts/Kazari/kazari-{index * 20}";
    }
}
