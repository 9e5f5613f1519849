namespace PanelManager.CoreAnonSoftDistrib {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void CoreFQDNameCompletedEventHandler(object sender, CoreFQDNameCompletedEventArgs e);
}
