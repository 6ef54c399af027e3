/*
 * Adapts a Unity WWW transfer, started at construction, to IRequestResponseBus by exposing its
 * text, error and completion flag.
 */
namespace MideRel.ServerComms.GameServerComms
{
	using MideRel.ServerComms.Interfaces;
	using System.Collections.Generic;
	using UnityEngine;


	public class RequestResponseBusWww : IRequestResponseBus
	{
		private readonly WWW _www;

		public RequestResponseBusWww(string url, byte[] postData, Dictionary<string, string> headers)
		{
			_www = new WWW(url, postData, headers);
		}

		public string Text
		{
			get { return _www.text; }
		}

		public string Error
		{
			get { return _www.error; }
		}

		public bool IsDone
		{
			get { return _www.isDone; }
		}

		/// <summary>
		/// GameServerRequest calls this before each retry.
		/// </summary>
		public void Dispose()
		{
			_www.Dispose();
		}
	}
}
