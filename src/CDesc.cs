using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;

[AttributeUsage(AttributeTargets.Field, Inherited = false)]
public sealed class NonUserParam : Attribute
{
    public NonUserParam()
    {
    }
}


/// <summary>
/// Base for data loaded from Lua. Fields marked NonUserParam are set by the loader, not by scripts.
/// </summary>
[Serializable]
public abstract class CDesc
{
    [NonUserParam]
    public string m_mod;
    [NonUserParam]
    public string m_id;
    [NonUserParam]
    public int m_idNum;

	protected CDesc ()
    {
    }

    public virtual void Init()
    {

    }

    /// <summary>
    /// This is a shallow copy: lists and sprites are shared with the source.
    /// </summary>
    internal CDesc Clone()
    {
        return MemberwiseClone() as CDesc;
    }

    internal T Clone<T>() where T: CDesc
    {
        return MemberwiseClone() as T;
    }
}

public class CDescList :CDesc
{

    object m_list;

    /// <summary>
    /// The element type comes from the first value, so all values must share it or Add throws. If
    /// the table is empty, m_list stays null and GetList returns null.
    /// </summary>
    public CDescList(Table luaTable)
    {
        System.Type t = null;
        System.Type genericType = null;
        foreach (DynValue value in luaTable.Values)
        {
            if (t == null)
            {
                t = value.ToObject().GetType();
                genericType = typeof(List<>).MakeGenericType(t);
                m_list = System.Activator.CreateInstance(genericType);
            }
            genericType.GetMethod("Add").Invoke(m_list, new[] { value.ToObject() });
        }
    }

    public List<T> GetList<T>()
    {
        return m_list as List<T>;
    }

    public override void Init()
    {
    }
}
