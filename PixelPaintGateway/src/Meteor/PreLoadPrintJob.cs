/*
 * Defines two repeat modes and a class whose constructor stores one preloaded job's bit depth,
 * image, top position, copy count, repeat mode and id in private fields.
 */
using Nordetia.Meteor;

namespace PixelPaintGateway.Meteor
{
    public enum REPEAT_MODE
    {
        SEAMLESS = 0,
        DISCRETE = 1
    }

    class PreLoadPrintJob 
    {
        readonly int _bpp;
        IMeteorImageData? _image;
        readonly int _ytop;
        readonly int _copies;
        readonly REPEAT_MODE _repeatmode;
        readonly int _jobid;

        public PreLoadPrintJob(int bpp, IMeteorImageData image, int yTop, int copies, REPEAT_MODE repeatMode, int jobId )
        {
            this._bpp = bpp;
            this._image = image;
            this._ytop = yTop;
            this._copies = copies;
            this._repeatmode = repeatMode;
            this._jobid = jobId;
        }
    }

}
