namespace Garvelix.PelroZo.UI

{
internal partial class UnitsWindow : ScaledUIControl
{
private System.ComponentModel.IContainer components = null ;

/// <summary>

/// Clean up any resources being used.

/// </summary>

/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>

protected override void Dispose( bool disposing)

{
if (disposing && (components != null ))
{
components.Dispose();
}
base .Dispose(disposing);
}

#region Component Designer generated code

/// <summary>

/// Required method for Designer support - do not modify

/// the contents of this method with the code editor.

/// </summary>

private void InitializeComponent()

{
SuspendLayout();
// 
// UnitsWindow
// 

base .AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F);
base .AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
AutoScroll = true ;
base .Name = "UnitsWindow" ;
base .Size = new System.Drawing.Size( 240, 294);
Title = "Change Units" ;
ResumeLayout( false );

}
#endregion
}
}
