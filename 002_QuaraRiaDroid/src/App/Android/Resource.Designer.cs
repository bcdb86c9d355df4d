#pragma warning disable 1591

namespace QuaraRia.Droid {
	
	
	// <summary>
	// Klasa utworzona na podstawie zasobów przez rozszerzenie Xamarina Androida.
	// Nie modyfikuj tego pliku ręcznie. Wprowadzaj zmiany za pomocą zasobu Android Designer
	// lub aktualizuj zasoby zgodnie z potrzebą i zbuduj ponownie, aby zaktualizować!
	// </summary>
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
