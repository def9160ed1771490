/*
 * Carries five avatar conditions as strings; NumImages and Height are kept as text rather than
 * numbers.
 */
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class Condition
    {
        public string Body { get; set; }
        public string Clothes { get; set; }
        public string Gender { get; set; }
        public string NumImages { get; set; }
        public string Height { get; set; }

        /// <summary>
        /// A null property shows as empty text inside its brackets.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[Body:{0}], [Clothes:{1}], [Gender:{2}], [NumImages:{3}], [Height:{4}]", Body, Clothes, Gender, NumImages, Height);
        }
    }
}
