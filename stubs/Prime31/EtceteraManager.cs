// Stands in for Prime31 Etcetera's EtceteraManager: native dialog answers; none come, since no dialog is shown.
using System;

public static class EtceteraManager
{
#pragma warning disable 0067 // no dialog is shown, so no button is ever clicked

    public static event Action<string> alertButtonClickedEvent;
}
