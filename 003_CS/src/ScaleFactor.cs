/*
 * Stores width and height scale factors. The two-argument constructor sets Font to the smaller of
 * the two, so 1.5 and 0.8 give 0.8.
 */
namespace TorteFen
{
    public class ScaleFactor
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public float Font { get; set; }

        public ScaleFactor()
        {

        }
        public ScaleFactor(float Width, float Height)
        {
            this.Width = Width;
            this.Height = Height;
            this.Font = Width > Height ? Height : Width;
        }
    }

}
