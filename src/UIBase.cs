using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the UI root: a registry of the NGUI panels under the UI's parent, by GameObject name,
/// that shows and hides them, and finds widgets by GameObject name.
/// </summary>
public class UIBase<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
	protected Dictionary<string, UIPanel> m_PanelList = new Dictionary<string, UIPanel>();

	public event Action<UIPanel> OnPanelEnabled;
	public event Action<UIPanel> OnPanelDisabled;

	private Dictionary<string, Component> m_WidgetList = new Dictionary<string, Component>();

	public override void Awake()
	{
		base.Awake();

		UIPanel[] lPanels = transform.parent.GetComponentsInChildren<UIPanel>(true);
		for (int i = 0; i < lPanels.Length; i++)
		{
			if (!m_PanelList.ContainsKey(lPanels[i].name))
				m_PanelList.Add(lPanels[i].name, lPanels[i]);
		}
	}

	//Null when there is no panel of that name.
	public virtual UIPanel GetPanel(string lName)
	{
		UIPanel lPanel;
		if (!m_PanelList.TryGetValue(lName, out lPanel) || lPanel == null)
		{
			lPanel = Find<UIPanel>(lName);
			if (lPanel != null)
				m_PanelList[lName] = lPanel;
		}
		return lPanel;
	}

	//Shows or hides the named panel and returns it.
	public UIPanel DisplayPanel(string lName, bool lShow)
	{
		UIPanel lPanel = GetPanel(lName);
		if (lPanel != null && lPanel.gameObject.activeSelf != lShow)
		{
			lPanel.gameObject.SetActive(lShow);

			if (lShow && OnPanelEnabled != null)
				OnPanelEnabled(lPanel);
			else if (!lShow && OnPanelDisabled != null)
				OnPanelDisabled(lPanel);
		}
		return lPanel;
	}

	public void DisableAllPanels()
	{
		List<string> lNames = new List<string>(m_PanelList.Keys);
		for (int i = 0; i < lNames.Count; i++)
			DisplayPanel(lNames[i], false);
	}

	public UILabel GetLabel(string lName)		{	return GetWidget<UILabel>(lName);	}
	public UISprite GetSprite(string lName)		{	return GetWidget<UISprite>(lName);	}
	public UITexture GetTexture(string lName)	{	return GetWidget<UITexture>(lName);	}
	public UIButton GetButton(string lName)		{	return GetWidget<UIButton>(lName);	}

	private W GetWidget<W>(string lName) where W : Component
	{
		string lKey = typeof(W).Name + "/" + lName;
		Component lWidget;
		if (!m_WidgetList.TryGetValue(lKey, out lWidget) || lWidget == null)
		{
			lWidget = Find<W>(lName);
			if (lWidget != null)
				m_WidgetList[lKey] = lWidget;
		}
		return lWidget as W;
	}

	//Searches everything under the UI's parent, inactive objects included.
	private C Find<C>(string lName) where C : Component
	{
		C[] lComponents = transform.parent.GetComponentsInChildren<C>(true);
		for (int i = 0; i < lComponents.Length; i++)
		{
			if (lComponents[i].name == lName)
				return lComponents[i];
		}
		return null;
	}
}
