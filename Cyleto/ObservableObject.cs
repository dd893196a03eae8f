/*
 * Base class for bindable view models: a subclass calls OnPropertyChanged with a property name so
 * that WPF bindings reread that property.
 */
using System.ComponentModel;

namespace Cyleto
{
    /// <summary>
    /// 属性双向绑定
    /// 类型实现了 INotifyPropertyChanged 接口
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 触发PropertyChanged事件，通知每个绑定该属性在界面上的控件，告诉他们属性已经发生改变
        /// </summary>
        /// <param name="propertyName">属性的名称</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // When nothing is subscribed, the null-conditional call raises nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
