/*
 * Collects dimension point candidates from family instances hosted in the reference wall. The
 * wall's inserts are filtered to those visible in the active view, using a per-view id set kept
 * between calls. Each remaining instance yields one of two kinds of candidates, depending on the
 * opening mode: its center references at the insertion point, or its Left and Right references at
 * jamb points spread by its width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using AutoDimension.Core;
using AutoDimension.Geometry;

namespace AutoDimension.Rules;

// Portas e janelas hospedadas na parede de referência: centro ou ombreiras.
public partial class OpeningRule : IDimensionRule
{
    /// <summary>
    /// These hold the cached set and the id of the view it was built for. A different view id
    /// rebuilds the set.
    /// </summary>
    private ElementId? _vistaDoCache;
    private HashSet<ElementId>? _cache;

    public string DisplayName => "Aberturas";

    // Instâncias de família visíveis na vista ativa, guardadas por vista.
    private HashSet<ElementId>? VisiveisNaVista(DimensionContext context)
    {
        var vista = context.ActiveView;
        // Null here means no filtering, so Collect then keeps every insert.
        if (vista == null) return null;
        if (_cache != null && _vistaDoCache == vista.Id) return _cache;

        _vistaDoCache = vista.Id;
        _cache = new HashSet<ElementId>(new FilteredElementCollector(context.Document, vista.Id)
            .OfClass(typeof(FamilyInstance))
            .ToElementIds());
        return _cache;
    }

    public List<PointCandidate> Collect(DimensionContext context)
    {
        var candidatos = new List<PointCandidate>();
        var parede = context.ReferenceWall;
        var eixo = WallGeometryService.GetAxisLine(parede);
        var direcao = (eixo.GetEndPoint(1) - eixo.GetEndPoint(0)).Normalize();

        // The arguments ask for rectangular openings, embedded walls and shared embedded inserts,
        // but not shadows. Anything that is not a FamilyInstance is dropped below.
        var insertos = parede.FindInserts(true, false, true, true);
        var visiveis = VisiveisNaVista(context);
        // Any mode other than Centers takes the jamb path.
        bool centros = context.Settings.OpeningMode == OpeningDimensionMode.Centers;

        foreach (var id in insertos)
        {
            if (visiveis != null && !visiveis.Contains(id)) continue;
            if (context.Document.GetElement(id) is not FamilyInstance instancia) continue;
            candidatos.AddRange(centros ? CollectCenter(instancia, direcao) : CollectJambs(instancia, direcao));
        }

        return candidatos;
    }

    private static IEnumerable<PointCandidate> CollectCenter(FamilyInstance instance, XYZ axisDirection)
    {
        var centro = GetCenterPoint(instance);
        if (centro == null) yield break;

        // Every CenterLeftRight reference gets its own candidate, all at the same point.
        foreach (var reference in SafeGetReferences(instance, FamilyInstanceReferenceType.CenterLeftRight))
            yield return new PointCandidate(centro, reference, $"abertura Id {instance.Id} (centro)");
    }

    private static IEnumerable<PointCandidate> CollectJambs(FamilyInstance instance, XYZ axisDirection)
    {
        var centro = GetCenterPoint(instance);
        if (centro == null) yield break;

        // Jamb points are placed from the insertion point along the axis, not from the references'
        // own geometry. For example, a width of 3 puts them 1.5 either side of the center. The
        // family's Left plane is on its hand's back side, so a hand against the axis swaps them.
        double meio = GetWidth(instance) / 2;
        var mao = instance.HandOrientation.DotProduct(axisDirection) < 0 ? axisDirection.Negate() : axisDirection;
        var lados = new[]
        {
            (Tipo: FamilyInstanceReferenceType.Left, Ponto: centro - mao * meio, Rotulo: "ombreira"),
            (Tipo: FamilyInstanceReferenceType.Right, Ponto: centro + mao * meio, Rotulo: "ombreira"),
        };

        foreach (var lado in lados)
        {
            foreach (var reference in SafeGetReferences(instance, lado.Tipo))
                yield return new PointCandidate(lado.Ponto, reference, $"abertura Id {instance.Id} ({lado.Rotulo})");
        }
    }

    // Referências da família; falha ou lista nula vira sequência vazia.
    private static IEnumerable<Reference> SafeGetReferences(FamilyInstance instance, FamilyInstanceReferenceType type)
    {
        IList<Reference> references;
        // Only the call sits in the try, because C# forbids yield return inside a try block that
        // has a catch. A call that throws yields nothing.
        try
        {
            references = instance.GetReferences(type);
        }
        catch (Exception)
        {
            yield break;
        }

        if (references == null) yield break;

        foreach (var reference in references.Where(r => r != null))
            yield return reference;
    }

    private static XYZ? GetCenterPoint(FamilyInstance instance)
    {
        return (instance.Location as LocationPoint)?.Point;
    }

    private static double? ReadLength(Element element, BuiltInParameter builtIn)
    {
        var parametro = element?.get_Parameter(builtIn);
        // Only a parameter that has a value and is stored as a double counts. The number comes
        // back in Revit internal units.
        if (parametro == null || !parametro.HasValue || parametro.StorageType != StorageType.Double)
            return null;
        return parametro.AsDouble();
    }

    private static double WidthFromBoundingBox(FamilyInstance instance)
    {
        var caixa = instance.get_BoundingBox(null);
        if (caixa == null) return 0;
        // Width is the larger plan extent of the model-space box, so a 3 by 0.5 box gives 3. With
        // no box the width is 0.
        return Math.Max(caixa.Max.X - caixa.Min.X, caixa.Max.Y - caixa.Min.Y);
    }
}
