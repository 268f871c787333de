/*
 * Wraps a List<T> so that writes through the indexer call a callback with the index and value,
 * while Add and enumeration go straight to the list without a callback. The constructor count only
 * reserves capacity and Length starts at 0, so an element must be added before it can be assigned.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Indexer<T> : IEnumerable<T>
{
    private List<T> array;
    private Action<int, T>	setCallback;
    
	public Indexer(int count, Action<int, T> setCallback)
	{
		array = new List<T>(count);
        this.setCallback = setCallback;
	}
    
    public T this[int index]
    {
		get { return array[index]; }
        set
        {
            array[index] = value;
            if (setCallback != null) {
                setCallback(index, value);
            }
        }
	}

    public void Add(T element)
    {
		array.Add(element);
	}

    public int Length {
        get { return array.Count; }
    }

	public IEnumerator<T> GetEnumerator ()
	{
		return array.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator ()
	{
		return ((IEnumerable<T>)array).GetEnumerator();
	}
}
