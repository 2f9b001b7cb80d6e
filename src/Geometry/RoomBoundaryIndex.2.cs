using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace AutoDimension.Geometry;

/// <summary>Implementação do <see cref="IRoomLink"/> — as duas paredes delimitam o mesmo cômodo.</summary>
public class RoomBoundaryIndex : IRoomLink
{
    /// <summary>
    /// Empty means no room in the view produced a wall boundary, or the view or its room collection
    /// could not be read.
    /// </summary>
    public bool IsEmpty => _roomsByWall.Count == 0;
    public int WallCount => _roomsByWall.Count;

    /// <summary>
    /// Key is the wall id and the value is the set of ids of rooms it bounds. A wall between two
    /// rooms holds both ids.
    /// </summary>
    private readonly Dictionary<long, HashSet<long>> _roomsByWall = new();

    /// <summary>
    /// Mapeia cada parede aos cômodos cuja fronteira ela define. Passa a ser a
    /// fonte do "mesmo cômodo" — a divisória interna com o cômodo do lado.
    /// </summary>
    public static RoomBoundaryIndex Build(Document doc, View view)
    {
        var index = new RoomBoundaryIndex();
        // A missing document or view gives an empty index, never an exception, so callers can
        // always ask ShareRoom.
        if (doc == null || view == null) return index;

        var opts = new SpatialElementBoundaryOptions
        {
            // o limite é a face de acabamento da parede
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
        };

        IEnumerable<Element> rooms;
        try
        {
            // Only rooms visible in this view are collected. If the collector throws, the index
            // stays empty.
            rooms = new FilteredElementCollector(doc, view.Id)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .ToElements();
        }
        catch (Exception) { return index; }

        foreach (var elem in rooms)
        {
            // Elements that are not SpatialElement carry no boundary segments and are skipped.
            if (elem is not SpatialElement room) continue;

            try
            {
                // With the Finish location, segments follow the finish faces. Segment element ids
                // still point to the wall that forms each face.
                var loops = room.GetBoundarySegments(opts);
                if (loops == null) continue;

                foreach (var loop in loops)
                {
                    if (loop == null) continue;
                    foreach (var seg in loop)
                    {
                        var refId = seg?.ElementId;
                        // Segments from room separation lines or other non-element edges have no
                        // valid id.
                        if (refId == null || refId == ElementId.InvalidElementId) continue;

                        // Only walls enter the index. Columns and other bounding elements are
                        // dropped here.
                        if (doc.GetElement(refId) is not Wall) continue;
                        long wallId = refId.Value;

                        // The same wall can appear in several segments of one room. The HashSet
                        // keeps each room id once.
                        if (!index._roomsByWall.TryGetValue(wallId, out var set))
                        {
                            set = new HashSet<long>();
                            index._roomsByWall[wallId] = set;
                        }
                        set.Add(room.Id.Value);
                    }
                }
            }
            catch (Exception) { /* cômodo mal-formado ou não colocado — ignora */ }
        }

        return index;
    }

    /// <summary>
    /// <c>true</c> se as duas paredes delimitam pelo menos um cômodo em comum.
    /// Parede sem fronteira indexada devolve <c>false</c> — quem decide o fallback
    /// é o chamador, não o índice.
    /// </summary>
    public bool ShareRoom(long wallIdA, long wallIdB)
    {
        // A wall absent from the index never shares a room, even with itself.
        if (!_roomsByWall.TryGetValue(wallIdA, out var a)) return false;
        if (!_roomsByWall.TryGetValue(wallIdB, out var b)) return false;

        // This stops at the first common room. Cost is the size of the first wall's room set.
        foreach (var roomId in a)
            if (b.Contains(roomId)) return true;
        return false;
    }
}
