/*
 * Event arguments that add no data of their own to EventArgs.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    class RecognitionStartingEventArgs : EventArgs
    {
    }
}
