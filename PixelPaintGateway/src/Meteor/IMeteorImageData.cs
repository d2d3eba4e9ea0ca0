/*
 * An image source that loads from a path and gives a preview bitmap, its document size and a
 * print-engine image command; it must be disposed.
 */
using System;
using System.Drawing;

namespace PixelPaintGateway.Meteor
{
    interface IMeteorImageData : IDisposable
    {
        bool Load(string Path);

        int[] GetBigImageCommand(int yTop, int trueBpp, int plane = 1, int xLeft = 1);

		string GetBaseName();

		Bitmap GetPreviewBitmap();
		
        int GetDocWidth();
		
        int GetDocHeight();
	}

}
