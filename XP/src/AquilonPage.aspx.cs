/*
 * Base page that builds a UIEnvironment for the current HttpContext during Init and exposes it
 * through Environment. GetIP returns X-Forwarded-For, or REMOTE_ADDR when that is empty.
 */
using System;
using Tortalor.Aquilon2.ClientEnvironment;

public class AquilonPage : System.Web.UI.Page
{
	private UIEnvironment _environment;

	protected override void OnInit(EventArgs e)
	{
		// Handlers are attached before base.OnInit, which raises Init, so AquilonPage_Init runs in
		// this same call.
		this.Init+=new EventHandler(AquilonPage_Init);
		this.Load+=new EventHandler(AquilonPage_Load);
		base.OnInit(e);
	}

	public void AquilonPage_Load(Object sender, EventArgs e)
	{
	}
	private void AquilonPage_Init(Object sender, EventArgs e)
	{
		_environment = new UIEnvironment(this.Context);
	}
	public static string GetIP()
	{
		string ip = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
		if (string.IsNullOrEmpty(ip))
		{
			ip = System.Web.HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
		}

		return ip;
	}

	public UIEnvironment Environment
	{
		get { return _environment; }
	}
}
