using System;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Хранилище НСИ оборудования: метаданные и дерево оборудования на дату.
    /// </summary>
    public interface INsiStorage
    {
        EquipmentMetadataNsi GetEquipmentMetaData(DateTime dt, int modelType, int syncZone);

        TimeSliceNsi GetEquipmentTree(DateTime dt, int modelType, int area, int treeKind);
    }
}
