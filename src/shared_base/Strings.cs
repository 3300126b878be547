/*
 * Looks up user-facing texts by dotted key. Once the state is loaded, a non-empty value from the
 * current app's dat resource plist overrides the built-in text. Otherwise the switch supplies a
 * built-in text, and a key found in neither place is returned unchanged as the text.
 */
namespace shared_base
{
    public class Strings
    {
        /// <summary>
        /// The private constructor means the class is used only through its static method.
        /// </summary>
        private Strings()
        {
        }
        public static string getString(string key)
        {
            // before 'state' load, we fall back to the English versions here.
            if (State.stateLoaded())
            {
                // Overrides are looked up for the app that is currently active in the state.
                string subAppId = State.getState().CurrentAppID;
                var datResource = State.getState().getDatResource(subAppId);

                // Without a dat resource for that app, only the built-in texts apply.
                if (datResource != null)
                {
                    // Plist attribute names use underscores in place of dots, so "download.failed"
                    // is looked up as "download_failed".
                    string subAppKey = key.Replace('.', '_');
                    // An empty override counts as missing, so the built-in text is used instead.
                    if(datResource.getPlist(subAppId).getRoot().hasNonEmptyAttribute(subAppKey)) {
                        return datResource.getPlist(subAppId).getRoot().getNonEmptyAttribute(subAppKey);
                    }
                }
            }
           
		    // Matching is exact and case-sensitive, so a key must be spelled exactly as in these
		    // cases to get a built-in text.
		    switch(key) {	
		    	// Texts for the scanner screen.
		    	case "scanner.code.unknown":
			    return "Code nicht erkannt.";
		    	case "scanner.top.text":
			    return "oben";
		    	case "scanner.bottom.text":
			    return "unten";
		    	case "scanner.flash.text":
			    return "Taschenlampe";
		    	case "scanner.cancel.text":
			    return "Abbrechen";
		    	// Texts for photo capture and photo selection.
		    	case "android.background.app":
			    return "Anwendung verlassen?";
		    	case "android.photo.not.supported":
			    return "Bildaufname nicht möglich";
		    	case "android.photo.select.not.supported":
			    return "Bildauswahl nicht möglich";
		    	case "android.photo.select.title":
			    return "Bildauswahl";
		    	case "android.photo.no.sdcard":
			    return "Bildaufnahme nicht möglich da kein externer Speicher verfügbar (SDCard)";
		    	case "photo.upload.in.progress":
			    return "Sende Daten";
		    	case "photo.confirm.remove":
			    return "Bild aus Liste entfernen?";
		    	case "no.photo.selection":
			    return "Gerät erlaubt keine Fotoauswahl";
		    	case "no.photo.take":
			    return "Gerät hat keine Kamerafunktion";
		    	// Mail compose result messages; failure and cancellation share the same text.
		    	case "ios.mailcompose.msg.cancelled":
			    return "Nachricht nicht gesendet";
		    	case "ios.mailcompose.msg.failed":
			    return "Nachricht nicht gesendet";
		    	case "ios.mailcompose.msg.saved":
			    return "Nachricht gespeichert";
		    	case "ios.mailcompose.msg.sent":
			    return "Nachricht gesendet";
		    	case "mailcompose.unchanged.content":
			    return "Keine Daten eingegeben.";
		    	case "list.empty.hint":
			    return "Keine Inhalte";
		    	case "bookmarks.empty.hint":
			    return "Noch keine Lesezeichen gespeichert";
		    	case "bookmarks.mail.button.name":
			    return "Senden";
		    	case "webview.loading":
			    return "Lade ..";			
		    	case "webview.refresh":
			    return "Neu Laden";			
		    	case "webview.open.browser":
			    return "Im Browser öffnen";			
		    	case "menu.exit":
			    return "Beenden";			
		    	// Reachability and confirmation dialog captions, followed by the dialog button
		    	// labels.
		    	case "reachability.none":
			    return "Internet nicht erreichbar";			
		    	case "dialog.search.stop":
			    return "Suche abbrechen?";			
		    	case "dialog.downlaod.stop":
			    return "Download abbrechen?";			
		    	case "dialog.request.stop":
			    return "Anfrage stoppen?";
		    	case "dialog.ok":
			    return "Ok";
		    	case "dialog.yes":
			    return "Ja";
		    	case "dialog.no":
			    return "Nein";
		    	case "dialog.cancel":
			    return "Abbruch";		
		    	// Download texts. The Download class and its cancel callback use
		    	// download.cancelled, download.cancel, download.failed and download.begin.
		    	case "download.cancelled":
			    return "Gestoppt.";		
		    	case "download.cancel":
			    return "Abbrechen";
		    	case "download.failed":
			    return "Download fehlgeschlagen.";
		    	case "download.begin":
			    return "Lade ...";			
		    	case "subapp.loading":
			    return "Lade ...";			
		    	case "subapp.confirm.install":
			    return "Region verfügbar. Jetzt installieren?";			
		    	case "update.confirm.install":
			    return "Neue Inhalte verfügbar. Jetzt herunterladen?";			
		    	case "app.up.to.date":
			    return "Anwendung aktuell.";			
		    	case "update.complete":
			    return "Update ausgeführt";		
		    	// Labels for search and sorting.
		    	case "search.nearmesearch":
			    return "Umkreissuche";		
		    	case "search.unlimited":
			    return "unbegrenzt";			
		    	case "search.term":
			    return "Suchbegriff";			
		    	case "search.category":
			    return "Kategorie";			
		    	case "search.category.any":
			    return "Jede Kategorie";			
		    	case "search.begin":
			    return "Anzeigen";		
		    	case "search.term.optional":
			    return "(optional)";			
		    	case "search.nolocation":
			    return "(Position unbekannt)";
		    	case "search.active":
			    return "Suche ..";		
		    	case "search.noresult":
			    return "Leider nichts gefunden";
		    	case "sort.distance":
			    return "Entfernung";		
		    	case "sort.alphabet":
			    return "Alphabetisch";
		    	case "sort.button.name":
			    return "Sortieren";
		    	// Map texts; the three unknown-location keys share one text.
		    	case "map.route.not.found":
			    return "Keine Streckeninformationen gefunden";		
		    	case "map.button.name":
			    return "Karte";		
		    	case "map.route.unknown.location":
			    return "Derzeitige Position unbekannt";		
		    	case "map.apo.unknown.location":
			    return "Derzeitige Position unbekannt";		
		    	case "nearme.nofind.unknown.location":
			    return "Derzeitige Position unbekannt";		
		    	case "navi.button.name":
			    return "Navi";		
		    	// Confirmation and permission texts for contact import and calendar export.
		    	case "vcard.import.confirm":
			    return "Kontaktdaten im Addressbuch speichern?";		
		    	case "vcard.permission.problem":
			    return "Keine Berechtigung";		
		    	case "calendarexport.confirm":
			    return "Termin im Kalender eintragen?";		
		    	case "calendarexport.permission.problem":
			    return "Keine Berechtigung";		
		    	case "vcard.success":
			    return "Eintrag erfolgreich gespeichert.";		
		    	case "bookmark.saved":
			    return "Lesezeichen gespeichert";		
		    	case "no.mail.function":
			    return "Gerät hat keine Emailfunktion";		
		    	case "no.phone.function":
			    return "Gerät hat keine Telefonfunktion";		
		    	case "confirm.call.number":
			    return "Möchten Sie die folgende Nummer anrufen?";		
		    	case "confirm.remove.item":
			    return "Eintrag entfernen?";		
		    	case "google.play.services.not.avilable":
			    return "GooglePlay Services nicht verfügbar.";
		    	case "abfall.time.select":
			    return "Benachrichtigung am";
		    	case "abfall.unregister.confirm":
			    return "Möchten Sie wirklich keine Benachrichtigungen mehr erhalten?";
		    	case "abfall.registered":
			    return "Erfolgreich registriert";
		    	case "abfall.unregistered":
			    return "Registrierung erfolgreich entfernt";
                        case "camera.permission.denied":
                            return "Die Anwendung darf leider nicht auf die Kamera zugreifen.";

            }

            // Unknown keys are returned as they are, so a missing text shows up as its key in the
            // UI.
            return key;
        }
    }
}
