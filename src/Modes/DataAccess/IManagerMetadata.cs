/*
 * Declares reading the metadata version of a sync zone and the metadata set for one day and area.
 */
using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Метаданные модели.
    /// </summary>
    public interface IManagerMetadata
    {
        DateTime GetMetaDataVersion(int syncZone);

        MetadataDataSet GetMetadataByDay(DateTime dt, int idArea);
    }
}
