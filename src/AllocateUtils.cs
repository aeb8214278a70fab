/*
 * Draws a requested number of primary key values from a sequence reader for an entity's table, and
 * returns them as objects whose type depends on the entity's key type.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.EntityElement;
using System;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    public class AllocateUtils
    {
        public static object[] GetEntrysPKIDs(SequenceReader seqReader, Entity entity, int pkCount)
        {
            // A zero count returns an empty array without touching the sequence reader.
            if (pkCount == 0)
            {
                return new string[0];
            }
            // Integer and long keys are converted to strings, so an int key with pkCount 3 yields
            // three strings; any other key type is read as strings directly.
            if (entity.PkFieldType == typeof(int))
            {
                var data = seqReader.GetSequence<int>(entity.TableName, pkCount).ToArray();
                return Array.ConvertAll<int, object>(data, aI => aI.ToString());
            }
            if (entity.PkFieldType == typeof(long))
            {
                var data = seqReader.GetSequence<long>(entity.TableName, pkCount).ToArray();
                return Array.ConvertAll<long, object>(data, aI => aI.ToString());
            }
            return seqReader.GetSequence<string>(entity.TableName, pkCount).ToArray();
        }
    }
}
