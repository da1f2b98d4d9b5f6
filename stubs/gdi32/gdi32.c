/* Stand-in for Windows' Gdi32.dll, which Mono on Linux lacks: only CreateRoundRectRgn,
   which the window's constructor calls. Mono's Region.FromHrgn takes the handle as a
   libgdiplus region, so this builds one: a rectangle with rounded corners. */
typedef struct GpPath GpPath;
typedef struct GpRegion GpRegion;

extern int GdipCreatePath(int fillMode, GpPath **path);
extern int GdipAddPathArcI(GpPath *path, int x, int y, int width, int height, float startAngle, float sweepAngle);
extern int GdipClosePathFigure(GpPath *path);
extern int GdipCreateRegionPath(GpPath *path, GpRegion **region);
extern int GdipDeletePath(GpPath *path);

void *CreateRoundRectRgn(int left, int top, int right, int bottom, int widthEllipse, int heightEllipse)
{
    GpPath *path = 0;
    GpRegion *region = 0;
    int w = widthEllipse < 1 ? 1 : widthEllipse, h = heightEllipse < 1 ? 1 : heightEllipse;

    if (GdipCreatePath(0, &path) != 0)
        return 0;
    GdipAddPathArcI(path, left, top, w, h, 180, 90);
    GdipAddPathArcI(path, right - w, top, w, h, 270, 90);
    GdipAddPathArcI(path, right - w, bottom - h, w, h, 0, 90);
    GdipAddPathArcI(path, left, bottom - h, w, h, 90, 90);
    GdipClosePathFigure(path);
    GdipCreateRegionPath(path, &region);
    GdipDeletePath(path);
    return region;
}
