/*
 * Defines named drawing layers as four shared static instances, each of which only stores the name
 * given to its constructor.
 */
using UnityEngine;

public class CLayer
{
	public static readonly CLayer World = new CLayer("World");
	public static readonly CLayer UI = new CLayer("UI");
	public static readonly CLayer Scroll = new CLayer("Scroll");
	public static readonly CLayer Minimap = new CLayer("Minimap");

	public string m_layerName;

	public CLayer(string layerName)
	{
		m_layerName = layerName;
	}
}
