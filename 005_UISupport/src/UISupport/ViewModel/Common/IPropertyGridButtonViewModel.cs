namespace Peldenor.UISupport
{
    /// <summary>
    /// One method serves every button, and the property name tells which action to run.
    /// </summary>
    public interface IPropertyGridButtonViewModel
    {
        /// <summary>
        /// 按钮类的控件点击后，会调用这个方法
        /// </summary>
        /// <param name="propertyName">按钮动作的属性名</param>
        void DoAction(string propertyName);
    }

}
