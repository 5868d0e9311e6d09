namespace XMLTransferTool {
	public partial class App : System.Windows.Application {
	}
}
