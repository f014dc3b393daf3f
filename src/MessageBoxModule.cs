/*
 * Shows a modal message box with the fixed title 提示 and returns the clicked button.
 */
using System.Windows;

namespace VelleLio
{
    /// <summary>
    /// 启动器消息框
    /// </summary>
    public static class MessageBoxModule
    {
        public static MessageBoxResult ShowMessage(string str, MessageBoxButton type)
        {
            return MessageBox.Show(str, "提示", type);
        }
    }
}
