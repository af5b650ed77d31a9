/*
 * User control with no logic beyond loading its layout from its paired markup file.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Common;

public partial class ReportFilterBar : UserControl
{
    public ReportFilterBar() => InitializeComponent();
}
