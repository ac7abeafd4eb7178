/*
 * Adds List and Dictionary subclasses whose content readers load each entry through
 * ContentReader.ReadSharedResource, so entries written as shared resources come back as shared
 * instances. Each reader reads a count, then one item or key/value pair per step, registering
 * callbacks that store items as they are resolved. The list reader appends in callback order. The
 * dictionary reader buffers keys and values and adds pairs only once both buffers are complete.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace CoreLib
{
  /// <summary>
  /// This is a separate type so that SharedResourceListReader, whose ContentTypeReader base targets
  /// exactly this type, reads it instead of a plain List reader.
  /// </summary>
  public class SharedResourceList<T> : List<T>
  {
  }

  public class SharedResourceDictionary<K, T> : Dictionary<K, T>
  {
  }

  public class SharedResourceListReader<T> : ContentTypeReader<SharedResourceList<T>>
  {
    protected override SharedResourceList<T> Read(ContentReader input, SharedResourceList<T> existingInstance)
    {
      // A passed-in instance is reused and appended to, not cleared.
      if (existingInstance == null)
      {
        existingInstance = new SharedResourceList<T>();
      }
      int count = input.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        input.ReadSharedResource<T>(item => existingInstance.Add(item));
      }
      return existingInstance;
    }
  }

  /// <summary>
  /// Collects keys and values in parallel lists, and fills the dictionary only when both lists
  /// reach numberOfItem. The keys[k], values[k] pairing needs callbacks to arrive in the order
  /// the items were written.
  /// </summary>
  public class SharedResourceDictionaryReader<K, T> : ContentTypeReader<SharedResourceDictionary<K, T>>
  {
    protected override SharedResourceDictionary<K, T> Read(ContentReader input, SharedResourceDictionary<K, T> existingInstance)
    {
      // Per-call state, so callbacks of each dictionary see only their own items.
      var keys = new List<K>();
      var values = new List<T>();
      int numberOfItem = 0;
      if (existingInstance == null)
      {
        existingInstance = new SharedResourceDictionary<K, T>();
      }
      int count = input.ReadObject<Int32>();
      for (int i = 0; i < count; ++i)
      {
        // default(K) boxes to a ValueType only for non-nullable value types. For reference types
        // and Nullable<T> it is null, so those keys take the shared-resource path below.
        if (default(K) is System.ValueType)
        {
          var key = input.ReadObject<K>();
          keys.Add(key);
        }
        else
        {
          input.ReadSharedResource<K>((K item) =>
          {
            keys.Add(item);
            if (keys.Count == numberOfItem && values.Count == numberOfItem)
            {
              for (int k = 0; k < numberOfItem; ++k)
              {
                existingInstance.Add(keys[k], values[k]);
              }
            }
          });
        }

        if (default(T) is System.ValueType)
        {
          var value = input.ReadObject<T>();
          values.Add(value);
        }
        else
        {
          input.ReadSharedResource<T>((T item) =>
          {
            values.Add(item);
            if (keys.Count == numberOfItem && values.Count == numberOfItem)
            {
              for (int k = 0; k < numberOfItem; ++k)
              {
                existingInstance.Add(keys[k], values[k]);
              }
            }
          });
        }
        // The lambdas capture numberOfItem itself, not a copy, so callbacks that run after the
        // loop see the final count. Example: count 2 with int keys and shared values. The keys
        // become [a, b] at once. The first value callback leaves values.Count at 1; the second
        // brings it to 2 and adds (a, v0) and (b, v1). A repeated key makes Dictionary.Add throw.
        ++numberOfItem;
      }
      return existingInstance;
    }
  }
}
