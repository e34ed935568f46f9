// Stands in for the maker's own pdfium build "pdfiumex" (not to be had): shared declarations of the
// stand-in. Stock pdfium (package bblanchon.PDFium.Linux) does the rendering, text and forms; the
// low-level object layer that stock pdfium lacks is done with qpdf (Debian libqpdf-dev), which opens
// the same file or memory next to every stock document.
#pragma once
#include <fpdf_annot.h>
#include <fpdf_attachment.h>
#include <fpdf_dataavail.h>
#include <fpdf_doc.h>
#include <fpdf_formfill.h>
#include <fpdf_save.h>
#include <fpdf_signature.h>
#include <fpdfview.h>
#include <qpdf/QPDF.hh>
#include <qpdf/QPDFObjectHandle.hh>
#include <map>
#include <memory>
#include <mutex>
#include <set>
#include <string>
#include <tuple>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

struct Doc;
// One handle per object: the same PDF object always gives the same handle, so callers may compare
// handles. A reference read from a container gets its own handle (ref) apart from its target.
struct Obj {
  Doc* d;
  QPDFObjectHandle o;
  bool ref;
  QPDFObjGen root;  // the indirect object holding a direct one (0 0: the trailer)
};
struct Doc {
  FPDF_DOCUMENT stock = nullptr;
  std::unique_ptr<QPDF> q;  // null when qpdf could not open what pdfium opened
  std::string data, password;
  unsigned long error = FPDF_ERR_SUCCESS;  // the security handler's: FPDF_ERR_PASSWORD when opened locked
  bool xrefRebuilt = false;  // qpdf had to reconstruct the cross-reference table
  std::map<std::tuple<const void*, int, int, bool>, Obj*> handles;
  std::set<QPDFObjGen> dirty;
  bool trailerDirty = false;
  int firstNew = 1;  // object numbers from here on were made by the object layer
  std::vector<QPDFObjectHandle> pages;
  std::map<int, int> generations;  // object number -> generation in the file
};

extern std::recursive_mutex mu;
#define LOCK std::lock_guard<std::recursive_mutex> lock_(mu)

// Resolves the real stock export past the stand-in's own wrapper of the same name.
void* stock_sym(const char* name);
#define STOCK(name) static auto real = reinterpret_cast<decltype(&name)>(stock_sym(#name))

Doc* doc_of(FPDF_DOCUMENT document);
Obj* obj_of(const void* handle);
void* handle_of(Doc* d, QPDFObjectHandle o, bool ref = false, QPDFObjGen root = QPDFObjGen());
void* child_of(Obj* parent, QPDFObjectHandle c, bool resolve);
void touch(Obj* o);
void alias(const void* stock, void* handle);
extern "C" void* FPDFAnnot_GetDict(FPDF_ANNOTATION annot);
Doc* page_doc(FPDF_PAGE page, QPDFObjectHandle* dict);

std::string utf16le(const std::string& utf8);  // with the two-byte terminator
std::string from_wide(FPDF_WIDESTRING s);
QPDFObjectHandle get(QPDFObjectHandle o, const std::string& key);  // null unless o is a dictionary holding key
std::string raw_text(QPDFObjectHandle o);
std::string text_of(QPDFObjectHandle o);
unsigned long put(const std::string& s, void* buffer, unsigned long length);
QPDFObjectHandle resolve_dest(Doc* d, QPDFObjectHandle dest);
