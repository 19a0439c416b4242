/*
 * Button action contract; content defaults to "" and callBack to null, so implementations must
 * cope with no callback.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public interface IPropertyGridButtonViewModel
    {
        void DoAction(string propertyName, string content = "", Action<object, string> callBack = null);
    }
}
