/*
 * Gives the tests a window titled drag, kept at the default top-left location, whose mouse press
 * drags the argument paths as copies.
 */
using System.Windows.Forms;

// 测试用的拖放来源：在窗口上按下鼠标，就把参数中的文件拖出去。
static class DragSource
{
    static void Main(string[] args)
    {
        var form = new Form { Text = "drag", StartPosition = FormStartPosition.Manual };
        form.MouseDown += (sender, e) => form.DoDragDrop(new DataObject(DataFormats.FileDrop, args), DragDropEffects.Copy);
        Application.Run(form);
    }
}
