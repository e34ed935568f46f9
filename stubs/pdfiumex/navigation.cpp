// Stands in for the maker's own pdfium build "pdfiumex": the stock functions whose handles are PDF
// objects (bookmarks, actions, destinations, link annotations, signatures, named destinations, page
// actions). In the maker's build these handles and the object layer's handles are one kind, so code
// passes them back and forth; here they are all the stand-in's handles, answered from qpdf.
#include "pdfiumex.h"
#include <qpdf/QPDFNameTreeObjectHelper.hh>
#include <algorithm>
#include <cstring>

using H = void*;
// Stock handle types convert from the stand-in's handles.
struct AnyH {
  void* p;
  template <class T> operator T*() const { return (T*)p; }
};
#define OBJ(h, fail) LOCK; Obj* p = obj_of(h); if (!p) return fail; QPDFObjectHandle o = p->o
#define DOC(fail) LOCK; Doc* d = doc_of(document); if (!d) return fail

static AnyH dict_in(Obj* p, const char* key) { auto v = get(p->o, key); return {v.isDictionary() ? child_of(p, v, true) : nullptr}; }
static AnyH dest_handle(Doc* d, QPDFObjectHandle dest) {
  auto a = resolve_dest(d, dest);
  return AnyH{a.isInitialized() ? handle_of(d, a, false, a.isIndirect() ? a.getObjGen() : QPDFObjGen()) : nullptr};
}
static float num(QPDFObjectHandle o) { return o.isNumber() ? (float)o.getNumericValue() : 0.f; }

// Bookmarks
EXPORT FPDF_BOOKMARK FPDFBookmark_GetFirstChild(FPDF_DOCUMENT document, FPDF_BOOKMARK bookmark) {
  DOC(nullptr);
  if (!bookmark) {
    auto outlines = get(d->q->getRoot(), "/Outlines");
    auto first = get(outlines, "/First");
    return AnyH{first.isDictionary() ? handle_of(d, first, false, outlines.isIndirect() ? outlines.getObjGen() : QPDFObjGen()) : nullptr};
  }
  Obj* p = obj_of(bookmark);
  return p ? dict_in(p, "/First") : AnyH{nullptr};
}
EXPORT FPDF_BOOKMARK FPDFBookmark_GetNextSibling(FPDF_DOCUMENT document, FPDF_BOOKMARK bookmark) {
  LOCK;
  Obj* p = obj_of(bookmark);
  void* next = p ? (void*)dict_in(p, "/Next") : nullptr;
  return AnyH{next == (void*)bookmark ? nullptr : next};
}
EXPORT unsigned long FPDFBookmark_GetTitle(FPDF_BOOKMARK bookmark, void* buffer, unsigned long length) { OBJ(bookmark, 0); return put(utf16le(text_of(get(o, "/Title"))), buffer, length); }
EXPORT int FPDFBookmark_GetCount(FPDF_BOOKMARK bookmark) { OBJ(bookmark, 0); auto c = get(o, "/Count"); return c.isInteger() ? c.getIntValueAsInt() : 0; }
EXPORT FPDF_ACTION FPDFBookmark_GetAction(FPDF_BOOKMARK bookmark) { OBJ(bookmark, nullptr); return dict_in(p, "/A"); }
EXPORT FPDF_DEST FPDFBookmark_GetDest(FPDF_DOCUMENT document, FPDF_BOOKMARK bookmark) {
  DOC(nullptr);
  Obj* p = obj_of(bookmark);
  if (!p) return nullptr;
  if (AnyH dest = dest_handle(d, get(p->o, "/Dest")); dest.p) return dest;
  AnyH action = dict_in(p, "/A");
  return action.p ? FPDFAction_GetDest(document, action) : nullptr;
}
EXPORT FPDF_BOOKMARK FPDFBookmark_Find(FPDF_DOCUMENT document, FPDF_WIDESTRING title) {
  DOC(nullptr);
  std::string wanted = from_wide(title);
  std::set<const void*> seen;
  std::vector<FPDF_BOOKMARK> pending{FPDFBookmark_GetFirstChild(document, nullptr)};
  while (!pending.empty()) {
    FPDF_BOOKMARK b = pending.back();
    pending.pop_back();
    if (!b || !seen.insert(b).second) continue;
    if (text_of(get(obj_of(b)->o, "/Title")) == wanted) return b;
    pending.push_back(FPDFBookmark_GetNextSibling(document, b));
    pending.push_back(FPDFBookmark_GetFirstChild(document, b));
  }
  return nullptr;
}

// Actions
static int action_type(QPDFObjectHandle o) {
  auto s = get(o, "/S");
  std::string n = s.isName() ? s.getName() : "";
  return n == "/GoTo" ? PDFACTION_GOTO : n == "/GoToR" ? PDFACTION_REMOTEGOTO : n == "/URI" ? PDFACTION_URI
       : n == "/Launch" ? PDFACTION_LAUNCH : n == "/GoToE" ? PDFACTION_EMBEDDEDGOTO : PDFACTION_UNSUPPORTED;
}
EXPORT unsigned long FPDFAction_GetType(FPDF_ACTION action) { OBJ(action, PDFACTION_UNSUPPORTED); return o.isDictionary() ? action_type(o) : PDFACTION_UNSUPPORTED; }
EXPORT FPDF_DEST FPDFAction_GetDest(FPDF_DOCUMENT document, FPDF_ACTION action) {
  DOC(nullptr);
  Obj* p = obj_of(action);
  if (!p) return nullptr;
  int type = action_type(p->o);
  return type == PDFACTION_GOTO || type == PDFACTION_REMOTEGOTO || type == PDFACTION_EMBEDDEDGOTO ? dest_handle(d, get(p->o, "/D")) : AnyH{nullptr};
}
// The file of a remote or launch action: a file specification string, or the dictionary's /UF, /F
// or /Unix (/Launch may hold it under /Win). UTF-8.
EXPORT unsigned long FPDFAction_GetFilePath(FPDF_ACTION action, void* buffer, unsigned long length) {
  OBJ(action, 0);
  int type = action_type(o);
  if (type != PDFACTION_LAUNCH && type != PDFACTION_REMOTEGOTO && type != PDFACTION_EMBEDDEDGOTO) return 0;
  auto file = get(o, "/F");
  if (!file.isString() && !file.isDictionary()) file = get(get(o, "/Win"), "/F");
  if (file.isDictionary()) for (auto k : {"/UF", "/F", "/Unix"}) if (get(file, k).isString()) { file = get(file, k); break; }
  return file.isString() ? put(file.getUTF8Value() + '\0', buffer, length) : 0;
}
EXPORT unsigned long FPDFAction_GetURIPath(FPDF_DOCUMENT document, FPDF_ACTION action, void* buffer, unsigned long length) {
  DOC(0);
  Obj* p = obj_of(action);
  if (!p || action_type(p->o) != PDFACTION_URI) return 0;
  std::string uri = raw_text(get(p->o, "/URI"));
  auto base = get(get(d->q->getRoot(), "/URI"), "/Base");
  if (base.isString() && uri.find(':') == std::string::npos) uri = base.getStringValue() + uri;
  return put(uri + '\0', buffer, length);
}

// Destinations: [page /View params...], the page an object or (remote) a number.
EXPORT int FPDFDest_GetDestPageIndex(FPDF_DOCUMENT document, FPDF_DEST dest) {
  DOC(-1);
  Obj* p = obj_of(dest);
  if (!p || !p->o.isArray() || p->o.getArrayNItems() == 0) return -1;
  auto page = p->o.getArrayItem(0);
  if (page.isInteger()) return page.getIntValueAsInt();
  try {
    if (d->pages.empty()) d->pages = d->q->getAllPages();
  } catch (std::exception&) { return -1; }
  for (size_t i = 0; i < d->pages.size(); i++) if (d->pages[i].isSameObjectAs(page)) return (int)i;
  return -1;
}
EXPORT unsigned long FPDFDest_GetView(FPDF_DEST dest, unsigned long* count, FS_FLOAT* params) {
  OBJ(dest, PDFDEST_VIEW_UNKNOWN_MODE);
  static const std::vector<std::string> views{"", "/XYZ", "/Fit", "/FitH", "/FitV", "/FitR", "/FitB", "/FitBH", "/FitBV"};
  static const int counts[] = {0, 3, 0, 1, 1, 4, 0, 1, 1};
  *count = 0;
  if (!o.isArray() || o.getArrayNItems() < 2 || !o.getArrayItem(1).isName()) return PDFDEST_VIEW_UNKNOWN_MODE;
  auto it = std::find(views.begin(), views.end(), o.getArrayItem(1).getName());
  if (it == views.end()) return PDFDEST_VIEW_UNKNOWN_MODE;
  int view = (int)(it - views.begin());
  *count = std::min(counts[view], o.getArrayNItems() - 2);
  for (unsigned long i = 0; i < *count; i++) params[i] = num(o.getArrayItem((int)i + 2));
  return view;
}
EXPORT FPDF_BOOL FPDFDest_GetLocationInPage(FPDF_DEST dest, FPDF_BOOL* hasX, FPDF_BOOL* hasY, FPDF_BOOL* hasZoom, FS_FLOAT* x, FS_FLOAT* y, FS_FLOAT* zoom) {
  OBJ(dest, false);
  if (!o.isArray() || o.getArrayNItems() < 2 || !o.getArrayItem(1).isName() || o.getArrayItem(1).getName() != "/XYZ") return false;
  FPDF_BOOL* has[] = {hasX, hasY, hasZoom};
  FS_FLOAT* value[] = {x, y, zoom};
  for (int i = 0; i < 3; i++) {
    auto v = 2 + i < o.getArrayNItems() ? o.getArrayItem(2 + i) : QPDFObjectHandle::newNull();
    *has[i] = v.isNumber();
    *value[i] = num(v);
  }
  return true;
}

// Named destinations: the /Names /Dests name tree, then the catalog's /Dests dictionary.
static std::vector<std::pair<std::string, QPDFObjectHandle>> named_dests(Doc* d) {
  std::vector<std::pair<std::string, QPDFObjectHandle>> all;
  auto root = d->q->getRoot();
  try {
    auto tree = get(get(root, "/Names"), "/Dests");
    if (tree.isDictionary()) for (auto item : QPDFNameTreeObjectHelper(tree, *d->q)) all.emplace_back(item.first, item.second);
  } catch (std::exception&) {}
  auto dests = get(root, "/Dests");
  if (dests.isDictionary()) for (auto& k : dests.getKeys()) all.emplace_back(k.substr(1), dests.getKey(k));
  return all;
}
EXPORT FPDF_DWORD FPDF_CountNamedDests(FPDF_DOCUMENT document) { DOC(0); return (FPDF_DWORD)named_dests(d).size(); }
EXPORT FPDF_DEST FPDF_GetNamedDestByName(FPDF_DOCUMENT document, FPDF_BYTESTRING name) {
  DOC(nullptr);
  return name ? dest_handle(d, QPDFObjectHandle::newString(name)) : AnyH{nullptr};
}
EXPORT FPDF_DEST FPDF_GetNamedDest(FPDF_DOCUMENT document, int index, void* buffer, long* length) {
  DOC(nullptr);
  auto all = named_dests(d);
  if (index < 0 || index >= (int)all.size()) { *length = -1; return nullptr; }
  AnyH dest = dest_handle(d, all[index].second);
  std::string name = utf16le(all[index].first);
  if (!dest.p) { *length = -1; return nullptr; }
  if (!buffer) *length = (long)name.size();
  else if (*length < (long)name.size()) *length = -1;
  else { memcpy(buffer, name.data(), name.size()); *length = (long)name.size(); }
  return dest;
}

// Link annotations
static AnyH link_at(Doc* d, QPDFObjectHandle page, int index) {
  auto list = get(page, "/Annots");
  if (!list.isArray() || index >= list.getArrayNItems()) return {nullptr};
  auto a = list.getArrayItem(index);
  if (!a.isDictionary() || !get(a, "/Subtype").isName() || get(a, "/Subtype").getName() != "/Link") return {nullptr};
  return {a.isIndirect() ? handle_of(d, a) : handle_of(d, a, false, page.getObjGen())};
}
EXPORT FPDF_BOOL FPDFLink_Enumerate(FPDF_PAGE page, int* start, FPDF_LINK* link) {
  LOCK;
  QPDFObjectHandle dict;
  Doc* d = page_doc(page, &dict);
  auto list = get(dict, "/Annots");
  if (!d || !start || !link || !list.isArray()) return false;
  for (int i = std::max(*start, 0); i < list.getArrayNItems(); i++)
    if (AnyH l = link_at(d, dict, i); l.p) { *start = i + 1; *link = l; return true; }
  return false;
}
static bool rect(QPDFObjectHandle o, FS_RECTF* r) {
  auto a = get(o, "/Rect");
  if (!a.isArray() || a.getArrayNItems() < 4) return false;
  float v[4];
  for (int i = 0; i < 4; i++) v[i] = num(a.getArrayItem(i));
  *r = {std::min(v[0], v[2]), std::max(v[1], v[3]), std::max(v[0], v[2]), std::min(v[1], v[3])};
  return true;
}
static int z_order(FPDF_PAGE page, double x, double y, FPDF_LINK* link) {
  QPDFObjectHandle dict;
  Doc* d = page_doc(page, &dict);
  auto list = get(dict, "/Annots");
  if (!d || !list.isArray()) return -1;
  for (int i = list.getArrayNItems() - 1, z = -1; i >= 0; i--) {
    AnyH l = link_at(d, dict, i);
    FS_RECTF r;
    if (!l.p || !rect(obj_of(l.p)->o, &r)) continue;
    if (x >= r.left && x <= r.right && y >= r.bottom && y <= r.top) {
      if (link) *link = l;
      z = 0;
      for (int k = 0; k < i; k++) z += link_at(d, dict, k).p != nullptr;
      return z;
    }
  }
  return -1;
}
EXPORT FPDF_LINK FPDFLink_GetLinkAtPoint(FPDF_PAGE page, double x, double y) { LOCK; FPDF_LINK link = nullptr; z_order(page, x, y, &link); return link; }
EXPORT int FPDFLink_GetLinkZOrderAtPoint(FPDF_PAGE page, double x, double y) { LOCK; return z_order(page, x, y, nullptr); }
EXPORT FPDF_ACTION FPDFLink_GetAction(FPDF_LINK link) { OBJ(link, nullptr); return dict_in(p, "/A"); }
EXPORT FPDF_DEST FPDFLink_GetDest(FPDF_DOCUMENT document, FPDF_LINK link) {
  DOC(nullptr);
  Obj* p = obj_of(link);
  if (!p) return nullptr;
  if (AnyH dest = dest_handle(d, get(p->o, "/Dest")); dest.p) return dest;
  AnyH action = dict_in(p, "/A");
  return action.p ? FPDFAction_GetDest(document, action) : nullptr;
}
EXPORT FPDF_BOOL FPDFLink_GetAnnotRect(FPDF_LINK link, FS_RECTF* r) { OBJ(link, false); return r && rect(o, r); }
EXPORT int FPDFLink_CountQuadPoints(FPDF_LINK link) { OBJ(link, 0); auto q = get(o, "/QuadPoints"); return q.isArray() ? q.getArrayNItems() / 8 : 0; }
EXPORT FPDF_BOOL FPDFLink_GetQuadPoints(FPDF_LINK link, int index, FS_QUADPOINTSF* points) {
  OBJ(link, false);
  auto q = get(o, "/QuadPoints");
  if (!points || !q.isArray() || index < 0 || (index + 1) * 8 > q.getArrayNItems()) return false;
  float* v = &points->x1;
  for (int i = 0; i < 8; i++) v[i] = num(q.getArrayItem(index * 8 + i));
  return true;
}
EXPORT FPDF_ANNOTATION FPDFLink_GetAnnot(FPDF_PAGE page, FPDF_LINK link) {
  LOCK;
  QPDFObjectHandle dict;
  Doc* d = page_doc(page, &dict);
  auto list = get(dict, "/Annots");
  if (!d || !list.isArray()) return nullptr;
  for (int i = 0; i < list.getArrayNItems(); i++) if (link && link_at(d, dict, i).p == (void*)link) return FPDFPage_GetAnnot(page, i);
  return nullptr;
}
EXPORT FPDF_LINK FPDFAnnot_GetLink(FPDF_ANNOTATION annot) {
  LOCK;
  Obj* p = obj_of(FPDFAnnot_GetDict(annot));
  return AnyH{p && get(p->o, "/Subtype").isName() && get(p->o, "/Subtype").getName() == "/Link" ? (void*)p : nullptr};
}
EXPORT FPDF_ACTION FPDF_GetPageAAction(FPDF_PAGE page, int type) {
  LOCK;
  QPDFObjectHandle dict;
  Doc* d = page_doc(page, &dict);
  if (!d || (type != FPDFPAGE_AACTION_OPEN && type != FPDFPAGE_AACTION_CLOSE)) return nullptr;
  auto aa = get(dict, "/AA");
  auto action = get(aa, type == FPDFPAGE_AACTION_OPEN ? "/O" : "/C");
  if (!action.isDictionary()) return nullptr;
  return AnyH{action.isIndirect() ? handle_of(d, action) : handle_of(d, action, false, aa.isIndirect() ? aa.getObjGen() : dict.getObjGen())};
}

// Signatures: the /V dictionaries of the AcroForm's top-level /Sig fields.
static std::vector<QPDFObjectHandle> signatures(Doc* d) {
  std::vector<QPDFObjectHandle> all;
  auto fields = get(get(d->q->getRoot(), "/AcroForm"), "/Fields");
  if (fields.isArray())
    for (auto& f : fields.getArrayAsVector())
      if (get(f, "/FT").isName() && get(f, "/FT").getName() == "/Sig" && get(f, "/V").isDictionary()) all.push_back(get(f, "/V"));
  return all;
}
EXPORT int FPDF_GetSignatureCount(FPDF_DOCUMENT document) { DOC(-1); return (int)signatures(d).size(); }
EXPORT FPDF_SIGNATURE FPDF_GetSignatureObject(FPDF_DOCUMENT document, int index) {
  DOC(nullptr);
  auto all = signatures(d);
  if (index < 0 || index >= (int)all.size()) return nullptr;
  return AnyH{handle_of(d, all[index])};
}
EXPORT unsigned long FPDFSignatureObj_GetContents(FPDF_SIGNATURE signature, void* buffer, unsigned long length) {
  OBJ(signature, 0);
  auto c = get(o, "/Contents");
  return c.isString() ? put(c.getStringValue(), buffer, length) : 0;
}
EXPORT unsigned long FPDFSignatureObj_GetByteRange(FPDF_SIGNATURE signature, int* buffer, unsigned long length) {
  OBJ(signature, 0);
  auto r = get(o, "/ByteRange");
  if (!r.isArray()) return 0;
  unsigned long n = r.getArrayNItems();
  if (buffer && length >= n) for (unsigned long i = 0; i < n; i++) buffer[i] = (int)num(r.getArrayItem((int)i));
  return n;
}
EXPORT unsigned long FPDFSignatureObj_GetSubFilter(FPDF_SIGNATURE signature, char* buffer, unsigned long length) {
  OBJ(signature, 0);
  auto s = get(o, "/SubFilter");
  return s.isName() ? put(s.getName().substr(1) + '\0', buffer, length) : 0;
}
EXPORT unsigned long FPDFSignatureObj_GetReason(FPDF_SIGNATURE signature, void* buffer, unsigned long length) {
  OBJ(signature, 0);
  auto r = get(o, "/Reason");
  return r.isString() ? put(utf16le(r.getUTF8Value()), buffer, length) : 0;
}
EXPORT unsigned long FPDFSignatureObj_GetTime(FPDF_SIGNATURE signature, char* buffer, unsigned long length) {
  OBJ(signature, 0);
  auto m = get(o, "/M");
  return m.isString() ? put(m.getStringValue() + '\0', buffer, length) : 0;
}
EXPORT unsigned int FPDFSignatureObj_GetDocMDPPermission(FPDF_SIGNATURE signature) {
  OBJ(signature, 0);
  auto refs = get(o, "/Reference");
  if (!refs.isArray()) return 0;
  for (auto& r : refs.getArrayAsVector()) {
    auto method = get(r, "/TransformMethod");
    if (!method.isName() || method.getName() != "/DocMDP") continue;
    auto perm = get(get(r, "/TransformParams"), "/P");
    if (!perm.isInteger()) return 2;
    int v = perm.getIntValueAsInt();
    return v >= 1 && v <= 3 ? v : 0;
  }
  return 0;
}
