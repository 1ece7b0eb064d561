using Cyrotor;
using Cyrotor.Models;
using Cyrotor.Services;
using Cyrotor.Views;
using Prism;
using Prism.Ioc;
using Newtonsoft.Json;
using Cyrotor.Models.Entity;
using Cyrotor.Models.Type;
using Xamarin.Forms;

namespace GARRILIX {
	public partial class App {
        public App() {
			InitializeComponent();
		}
	}
}
