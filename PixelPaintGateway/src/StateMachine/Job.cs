/*
 * Holds one print job's name, top and left position, bit depth, plane and width, plus its image
 * list. The images are stored either as one flat list in Images or grouped per numbered option in
 * Job_Options. The parameterless constructor leaves every property at its default so the
 * properties can be filled afterwards.
 */
using System;

namespace PixelPaintGateway.StateMachine
{
    public class Job
    {
        public Job_Option[]? Job_Options { get; set; }
        public string[] Images { get; set; }
        public String Name { get; set; }
        public int Bpp { get; set; }
        public int Xleft { get; set; }
        public int Ytop { get; set; }
        public int Plane { get; set; }
        public int Width { get; set; }

        public class Job_Option
        {
            public int Option { get; set; }
            public string[] Images { get; set; }
        }

        public Job()
        {
        }


        /// <summary>
        /// Sets Job_Options and leaves Images null, while the constructor below does the reverse,
        /// so only one of the two is set by either constructor.
        /// </summary>
        public Job(string name, int ytop, int bpp, int plane, int xleft, int width, Job_Option[] job_options) {
            this.Name = name;
            this.Ytop = ytop;
            this.Plane = plane;
            this.Bpp = bpp;
            this.Xleft = xleft;
            this.Width = width;
            this.Job_Options = job_options;
        }

        public Job(string name, int ytop, int bpp, int plane, int xleft, int width, string[] images) {
            this.Name = name;
            this.Ytop = ytop;
            this.Plane = plane;
            this.Bpp = bpp;
            this.Xleft = xleft;
            this.Width = width;
            this.Images = images;
        }
    } 
}
