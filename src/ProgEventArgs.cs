/*
 * Immutable event data that Programmer raises at the end of each operation: which operation ran,
 * its result, and an optional description.
 */
using System;

namespace Picolink_Programmer
{
	public class ProgEventArgs : EventArgs
	{
		private string mDescrizione;
		private TIPO_EVENTO mTipoEvento;
		private TIPO_RETVAL mRetVal;

		public ProgEventArgs(TIPO_EVENTO tipoEvento, TIPO_RETVAL retVal, string descrizione)
		{
			mTipoEvento     = tipoEvento;
			mDescrizione    = descrizione;
			mRetVal         = retVal;
		}
		/// <summary>
		/// Sets the description to an empty string rather than null, so readers of Descrizione need
		/// no null check.
		/// </summary>
		public ProgEventArgs(TIPO_EVENTO tipoEvento,TIPO_RETVAL retVal)
		{
			mTipoEvento     = tipoEvento;
			mRetVal         = retVal;
			mDescrizione    = "";
		}


		public TIPO_EVENTO TipoEvento
		{
			get { return mTipoEvento; }
		}

		public TIPO_RETVAL RetVal
		{
			get { return mRetVal; }
		}

		public string Descrizione
		{
			get { return mDescrizione; }
		}

	}
}
