/*
 * Exception that UIFactoryMVVM throws when its view model closes without confirmation; it supplies
 * a fixed message whenever TypeHelper.IsNull treats the base message as null.
 */
using System;

namespace LorsaRa.Common.MVVM
{
    public class UIFactoryCreateValueCanceledException : Exception
    {
        public UIFactoryCreateValueCanceledException(string message = null)
            : base(message)
        {
        }

        public override string Message
        {
            get
            {
                if (TypeHelper.IsNull(base.Message))
                    return "UIFactory create value canceled.";

                return base.Message;
            }
        }
    }
}
