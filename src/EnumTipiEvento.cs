/*
 * Enumerations naming which operation a ProgEventArgs reports and the result it carries.
 */
namespace Picolink_Programmer
{
	public enum TIPO_EVENTO
	{
		RicercaDevice,
		LetturaParametri,
		ProgrammazioneParametri
	};
	public enum TIPO_RETVAL
	{
		ErrorePorta,
		ErroreTimeout,		
		Errore,
		ErroreDevice,
		ErroreAccessoRemoto,
		ErroreCodiceTecnico,
		Ok,
		Start,
		UpgradePanel,
		ErroreSerialeCloud,
		ErroreAccessoCloud
	};
}
