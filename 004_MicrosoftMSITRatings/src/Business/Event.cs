/*
 * Declares an internal delegate taking a sender and event arguments.
 */
using System;

namespace Microsoft.MSIT.Ratings.Business
{
    internal delegate void OnUpdateEventHandler(object sender, EventArgs e);
}
