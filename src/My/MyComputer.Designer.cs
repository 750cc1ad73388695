namespace SelnoVex.My {
	[global::System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
	[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
	internal class MyComputer :Microsoft.VisualBasic.Devices.Computer {
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		[global::System.Diagnostics.DebuggerHidden()]
		public MyComputer() :base() {
		}
}

}
