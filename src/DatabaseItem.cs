/*
 * Base for loadable database data, offering OnLoad and OnPostLoad hooks. The default OnPostLoad
 * walks the item's public properties by reflection. It resolves every DatabaseEntryRef it finds by
 * calling CacheEntry, which looks the ID up in Database.Instance. It also recurses into nested
 * DatabaseItem objects held directly or inside arrays and List properties. Because resolution goes
 * through Database.Instance, the walk must run after all entries are in the database;
 * DatabaseEntry.PostLoad sets the owning database first and then starts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

using Debug = UnityEngine.Debug;

public abstract class DatabaseItem
{
    /// <summary>
    /// OnLoad is called as soon as a database item is loaded, and is called
    /// BEFORE references within the item are posted/pointed.
    /// 
    /// Override -base.OnLoad();- to insert start of method functionality.
    /// </summary>
    public virtual void OnLoad() { }

    /// <summary>
    /// OnPostLoad is called as soon as a database item is loaded AND POSTED --
    /// that is, it is called AFTER references within the item are posted/pointed.
    /// 
    /// Override -base.OnPostLoad();- to insert end of method functionality.
    /// </summary>
    protected virtual void OnPostLoad()
    {
        // GetProperties with no flags returns only public properties, so references held in fields
        // or non-public properties are never resolved or recursed into.
        PropertyInfo[] properties = this.GetType().GetProperties();

        foreach(PropertyInfo prop in properties)
        {
            Type propType = prop.PropertyType;

            // The match is made on the generic definition because the closed type differs for each
            // T; CacheEntry is then invoked by reflection, since T is not known here.
            if(propType.IsGenericType &&
                propType.GetGenericTypeDefinition() == typeof(DatabaseEntryRef<>))
            {
                var fieldObject = prop.GetValue(this, null);

                if(fieldObject != null)
                {
                    MethodInfo info = propType.GetMethod("CacheEntry");
                    info.Invoke(fieldObject, null);
                }
            }
            else if(propType.IsArray)
            {
                // Arrays are scanned element by element with the same two cases as lists: nested
                // items recurse and references get cached, while other element types are ignored.
                // Unlike the List branch, exceptions here are not caught.
                var fieldObject = prop.GetValue(this, null);
                var fieldEnumerable = fieldObject as IEnumerable;

                if(fieldEnumerable != null)
                {
                    foreach(var element in fieldEnumerable)
                    {
                        if(element.GetType().IsSubclassOf(typeof(DatabaseItem)))
                        {
                            ((DatabaseItem)element).OnPostLoad();
                        }
                        else if(element.GetType().IsGenericType &&
                            element.GetType().GetGenericTypeDefinition() == typeof(DatabaseEntryRef<>))
                        {
                            MethodInfo info = element.GetType().GetMethod("CacheEntry");
                            info.Invoke(element, null);
                        }
                    }
                }
            }
            else if(propType.IsGenericType &&
                propType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // An exception while walking a List property is logged as a warning, and the
                // remaining properties are still processed.
                try
                {
                    var fieldObject = prop.GetValue(this, null);

                    if(fieldObject != null)
                    {
                        var fieldEnumerable = fieldObject as IEnumerable;

                        foreach(var element in fieldEnumerable)
                        {
                            Type eType = element.GetType();

                            if(eType.IsSubclassOf(typeof(DatabaseItem)))
                            {
                                ((DatabaseItem)element).OnPostLoad();
                            }
                            else if(eType.IsGenericType &&
                                eType.GetGenericTypeDefinition() == typeof(DatabaseEntryRef<>))
                            {
                                MethodInfo info = eType.GetMethod("CacheEntry");
                                info.Invoke(element, null);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Debug.LogWarning("Database validation exception: " + e.Message);
                }
            }
            else if(propType.IsSubclassOf(typeof(DatabaseItem)))
            {
                // A nested item receives only OnPostLoad here; this walk never calls its OnLoad.
                var fieldObject = prop.GetValue(this, null);

                if(fieldObject != null)
                {
                    ((DatabaseItem)fieldObject).OnPostLoad();
                }
            }
        }
    }

    public virtual void UpdateLocalizedData() { }
}
